namespace MyCar.Shared.Firebase
{
    /// <summary>
    /// Title and text of one received push message.
    /// </summary>
    public class PushNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
