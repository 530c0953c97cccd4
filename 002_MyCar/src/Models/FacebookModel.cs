/*
 * Plain holder for an ID, email and token. RegisterService posts it as JSON to the token
 * registration endpoint.
 */
namespace MyCar.Models
{
    public class FacebookModel
    {
        public string ID { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
    }
}
