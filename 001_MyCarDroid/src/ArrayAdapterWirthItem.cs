namespace MyCar.Droid
{
    /// <summary>
    /// Holder of nested helpers for the event editors' lists; they import it with using static and
    /// need nothing from it now.
    /// </summary>
    public static class ArrayAdapterWirthItem
    {
    }
}
