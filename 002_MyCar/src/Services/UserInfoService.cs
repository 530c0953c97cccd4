/*
 * Updates and fetches the signed-in user's info. No user ID is sent; each request carries only
 * Settings.AccessToken as a bearer token. Update returns true only for a success status with the
 * exact body "1". The getter maps its two failure paths the opposite way from the list services: a
 * "null" body becomes an empty UserInfoModel, while an exception yields null.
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
    public class UserInfoService
    {
        public async Task<bool> UpdateUserInfoAsync(UserInfoModel model)
        {
            try
            {
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/UserInfo/UpdateUserInfo", httpContent);
                if (!response.IsSuccessStatusCode)
                    return false;
                var res = await response.Content.ReadAsStringAsync();
                // A 2xx status with any body other than "1" still counts as not updated.
                return res.Equals("1") ? true : false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<UserInfoModel> GetUserInfoAsync()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                string url = string.Format("{0}/api/UserInfo/GetUserInfoByUserID", Globals.BASE_URL);
                // GetStringAsync throws on a non-success status, so an expired token ends in the
                // catch and returns null.
                string json = await httpClient.GetStringAsync(url);
                var data = JsonConvert.DeserializeObject<UserInfoModel>(json);
                if (data == null)
                    return new UserInfoModel();
                return data;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }
    }
}
