/*
 * Carries the same three values as FacebookModel, all set at once by the constructor.
 * RegisterService posts either type to the same token registration endpoint.
 */
namespace MyCar.Models
{
    public class FacebookUser
    {
        public FacebookUser(string id, string token, string email)
        {
            ID = id;
            Token = token;
            Email = email;
        }

        public string ID { get; set; }
        public string Token { get; set; }
        public string Email { get; set; }
    }
}
