/*
 * Plain record of a user's id, email, verification flag, picture and hd value.
 */
namespace MyCar.Models
{
    public class GoogleModel
    {
        public string id { get; set; }
        public string email { get; set; }
        public bool verified_email { get; set; }
        public string picture { get; set; }
        public string hd { get; set; }
    }
}
