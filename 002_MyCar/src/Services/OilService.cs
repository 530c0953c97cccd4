/*
 * Client for the oil endpoints of the backend. Each call builds a new HttpClient, attaches
 * Settings.AccessToken as a bearer token, and either posts the OilModel as JSON or fetches a list
 * through a query string. No method lets an exception escape: errors are sent to App Center
 * Crashes and turned into 0, false or an empty collection. Add returns the server's new ID parsed
 * from the response body, while update and delete report success only when the body is exactly
 * "1".
 */
using MyCar.Helpers;
using MyCar.Models;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MyCar.Services
{
    public class OilService
    {
        public async Task<int> AddOilAsync(OilModel model)
        {
            try
            {
                var client = new HttpClient();
                // The token is read on every call, so a token replaced after sign-in applies to
                // the next request.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Oil/AddOil", httpContent);
                // A non-success status returns 0 without reading the body. Callers must treat 0 as
                // failure, not as an ID.
                if (!response.IsSuccessStatusCode)
                    return 0;
                // The body must be a bare integer: "42" gives 42. Any other text, including a
                // quoted "\"42\"", throws inside the try and ends as 0.
                return Convert.ToInt32(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return 0;
            }
        }

        public async Task<bool> UpdateOilAsync(OilModel model)
        {
            try
            {
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Oil/UpdateOil", httpContent);
                if (!response.IsSuccessStatusCode)
                    return false;
                var res = await response.Content.ReadAsStringAsync();
                // Only the exact text "1" counts as success. Bodies such as "true", "\"1\"" or "2"
                // all return false.
                return res.Equals("1") ? true : false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<bool> DeleteOilAsync(OilModel model)
        {
            try
            {
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                string jsonString = JsonConvert.SerializeObject(model);
                HttpContent httpContent = new StringContent(jsonString);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(Globals.BASE_URL + "/api/Oil/DeleteOil", httpContent);
                if (!response.IsSuccessStatusCode)
                    return false;
                var res = await response.Content.ReadAsStringAsync();
                // Uses the same exact "1" check as UpdateOilAsync. The whole model is posted, not
                // just its ID.
                return res.Equals("1") ? true : false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<ObservableCollection<OilModel>> GetOilAsync(string CarID, string ID, string FromDate = "", string ToDate = "")
        {
            try
            {
                // Both dates default to today only when both are empty, formatted MM/dd/yyyy with
                // the invariant culture. If only one is given, the other is sent empty.
                if (string.IsNullOrEmpty(FromDate) && string.IsNullOrEmpty(ToDate))
                {
                    FromDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    ToDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                // string.Format places the four values into the query string exactly as passed.
                string url = string.Format("{0}/api/Oil/GetOil?carID={1}&ID={2}&FromDate={3}&ToDate={4}", Globals.BASE_URL, CarID, ID, FromDate, ToDate);
                // GetStringAsync throws on a non-success status, so server errors land in the
                // catch and yield an empty collection.
                string json = await httpClient.GetStringAsync(url);
                var data = JsonConvert.DeserializeObject<ObservableCollection<OilModel>>(json);
                // A JSON body of "null" deserializes to null and is returned as null, whereas a
                // thrown error returns an empty collection, so callers must handle both.
                if (data == null)
                    return null;
                return data;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ObservableCollection<OilModel>();
            }
        }
    }
}
