/*
 * Gets access tokens from the backend's /Token endpoint using the OAuth password grant. It also
 * reads the ID and email of a Facebook or Google account from their user-info APIs, using the
 * token that provider issued. The token methods return one string that is either the access token
 * or the server's error code, so callers must inspect it; any exception becomes "invalid_grant".
 * The social lookups return a FacebookModel for both providers, holding ID, Email and the provider
 * token, or null on failure.
 */
using System;
using System.Collections.Generic;
using MyCar.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net;
using MyCar.Helpers;
using SQLite;

namespace MyCar.Services
{
    public class LoginService
    {
        /// <summary>
        /// Sends Username, Password and grant_type=password as form-urlencoded fields, then parses
        /// the reply as JSON whatever its status. Success returns access_token; otherwise it
        /// returns the error field, or null if the reply lacks it. Since the catch also returns
        /// "invalid_grant", that value stands for both a refused login and a failed request.
        /// </summary>
        public async Task<string> LoginAsync(string username, string password)
        {
            try
            {
                List<KeyValuePair<string, string>> request = new List<KeyValuePair<string, string>>()
                {
                   new KeyValuePair<string, string>("Username", username),
                   new KeyValuePair<string, string>("Password", password),
                   new KeyValuePair<string, string>("grant_type", "password")
                };


                var Request = new HttpRequestMessage(HttpMethod.Post, Globals.BASE_URL + "/Token");
                Request.Content = new FormUrlEncodedContent(request);
                HttpClient client = new HttpClient();

                var response = await client.SendAsync(Request);
                var result = await response.Content.ReadAsStringAsync();
                // Deserializing to dynamic yields a JObject only when the reply is a JSON object.
                // Any other shape fails this assignment and lands in the catch.
                JObject data = JsonConvert.DeserializeObject<dynamic>(result);
                if (response.IsSuccessStatusCode)
                {
                    return data.Value<string>("access_token");
                }
                else
                {   
                    return data.Value<string>("error");
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return "invalid_grant";
            }
        }

        /// <summary>
        /// The provider token goes in the query string, and only id and email are requested. A null
        /// deserialization result makes the Token assignment throw, which ends in null.
        /// </summary>
        public async Task<FacebookModel> GetEmailAsync(string accessToken)
        {
            try
            {
                HttpClient client = new HttpClient();
                var response = JsonConvert.DeserializeObject<FacebookModel>(await client.GetStringAsync("https://graph.facebook.com/me?fields=id,email&access_token=" + accessToken));
                response.Token = accessToken;
                return response;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Google's token is sent as a Bearer header instead. Its lower-case id and email fields
        /// are copied into a FacebookModel, so callers receive the same shape from both providers.
        /// </summary>
        public async Task<FacebookModel> GetEmailGoogleAsync(string accessToken)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                var response = JsonConvert.DeserializeObject<GoogleModel>(await client.GetStringAsync(Globals.GOOGLE_USERINFO_URL + "?alt=json"));
                return new FacebookModel() { ID = response.id, Email = response.email, Token = accessToken };
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs the same password-grant request as LoginAsync, but the password is a fixed string
        /// from the code, so only username varies between calls. The return values follow
        /// LoginAsync: a token, an error code, or "invalid_grant" on an exception.
        /// </summary>
        public async Task<string> LoginFacebookAsync(string username)
        {
            try
            {
                List<KeyValuePair<string, string>> request = new List<KeyValuePair<string, string>>()
                {
                   new KeyValuePair<string, string>("Username", username),
                   new KeyValuePair<string, string>("Password", "<SOCIAL_LOGIN_PASSWORD>"),
                   new KeyValuePair<string, string>("grant_type", "password")
                };


                var Request = new HttpRequestMessage(HttpMethod.Post, Globals.BASE_URL + "/Token");
                Request.Content = new FormUrlEncodedContent(request);
                HttpClient client = new HttpClient();

                var response = await client.SendAsync(Request);
                var result = await response.Content.ReadAsStringAsync();
                JObject data = JsonConvert.DeserializeObject<dynamic>(result);
                if (response.IsSuccessStatusCode)
                {
                    return data.Value<string>("access_token");
                }
                else
                {
                    return data.Value<string>("error");
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return "invalid_grant";
            }
        }
    }
}
