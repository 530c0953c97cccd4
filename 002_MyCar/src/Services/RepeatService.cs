/*
 * Client for the repeat endpoints and the repeat-type list. Every call creates its own HttpClient
 * and attaches Settings.AccessToken as a bearer token. Add, update and delete post the RepeatModel
 * as JSON. Add parses the body as the new integer ID; update and delete accept only the body "1".
 * The two getters deserialize JSON lists. Exceptions never escape: they are sent to App Center
 * Crashes and mapped to 0, false or an empty collection.
 */
using MyCar.Helpers;
using MyCar.Models;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MyCar.Services
{
    public class RepeatService
    {
        public async Task<int> AddRepeatAsync(RepeatModel model)
        {
            try
            {
                // A new HttpClient per call means no header or connection state is shared between
                // requests or services.
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Repeat/AddRepeat", httpContent);
                // Failure is reported as 0, so a real record must never have ID 0 for callers to
                // tell the two apart.
                if (!response.IsSuccessStatusCode)
                    return 0;
                // Convert.ToInt32 accepts only a plain integer body, such as "7" giving 7. Text, a
                // decimal or a value past Int32 range throws and returns 0 through the catch.
                return Convert.ToInt32(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return 0;
            }
        }

        public async Task<bool> UpdateRepeatAsync(RepeatModel model)
        {
            try
            {
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Repeat/UpdateRepeat", httpContent);
                if (!response.IsSuccessStatusCode)
                    return false;
                var res = await response.Content.ReadAsStringAsync();
                // Success requires the exact body "1"; a 2xx status with any other body still
                // returns false.
                return res.Equals("1") ? true : false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<bool> DeleteRepeatAsync(RepeatModel model)
        {
            try
            {
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Repeat/DeleteRepeat", httpContent);
                if (!response.IsSuccessStatusCode)
                    return false;
                var res = await response.Content.ReadAsStringAsync();
                // Deletion posts the full serialized model rather than just its ID, and uses the
                // same "1" check as update.
                return res.Equals("1") ? true : false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<ObservableCollection<RepeatModel>> GetRepeatAsync(string CarID, string ID)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                // CarID and ID go into the query string exactly as passed by string.Format. Empty
                // values are sent as empty parameters.
                string url = string.Format("{0}/api/Repeat/GetRepeat?carID={1}&ID={2}", Globals.BASE_URL, CarID, ID);
                string json = await httpClient.GetStringAsync(url);
                var data = JsonConvert.DeserializeObject<ObservableCollection<RepeatModel>>(json);
                // A "null" body returns null, while exceptions return an empty collection, so null
                // and empty mean different failures.
                if (data == null)
                    return null;
                return data;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ObservableCollection<RepeatModel>();
            }
        }

        public async Task<List<TypeModel>> GetRepeatTypeAsync()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                // Unlike GetRepeatAsync, this request has no query parameters. The server returns
                // the same list of types for any bearer token.
                string url = string.Format("{0}/api/RepeatType/GetRepeatType", Globals.BASE_URL);
                string json = await httpClient.GetStringAsync(url);
                var data = JsonConvert.DeserializeObject<List<TypeModel>>(json);
                if (data == null)
                    return null;
                return data;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // On error, callers get an empty list rather than null, so binding to it still
                // works but shows no types.
                return new List<TypeModel>();
            }
        }
    }
}
