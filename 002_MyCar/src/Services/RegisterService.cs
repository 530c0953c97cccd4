/*
 * Sends account registration requests without any bearer token. It posts either a password account
 * built from the email and both passwords, or a token account from either Facebook model type.
 * Each method reports only whether the status code was in the success range; the response body is
 * never read. Exceptions are sent to App Center Crashes and become false.
 */
using MyCar.Helpers;
using MyCar.Models;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MyCar.Services
{
    public class RegisterService
    {
        public async Task<bool> RegisterAsync(string email, string phone, string password, string confirmPassword)
        {
            try
            {
                var client = new HttpClient();
                // The request body carries only Email, Password and ConfirmPassword.
                var account = new RegisterModel()
                {
                    Email = email,
                    Password = password,
                    ConfirmPassword = confirmPassword
                };

                string jsonString = JsonConvert.SerializeObject(account);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Account/Register", httpContent);

                // Any 2xx status counts as registered, whatever the body says.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Both RegisterByTokenAsync overloads post to the same endpoint. Their argument types both
        /// serialize to the keys ID, Email and Token, so the server gets the same shape from either
        /// one.
        /// </summary>
        public async Task<bool> RegisterByTokenAsync(FacebookModel model)
        {
            try
            {
                var client = new HttpClient();
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Account/RegisterByToken", httpContent);
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// This overload differs from the FacebookModel one only in parameter type. Overload
        /// resolution picks it from the compile-time type of the argument.
        /// </summary>
        public async Task<bool> RegisterByTokenAsync(FacebookUser model)
        {
            try
            {
                var client = new HttpClient();
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Account/RegisterByToken", httpContent);
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }
    }
}
