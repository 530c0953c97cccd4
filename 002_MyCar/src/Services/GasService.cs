/*
 * Handles fuel records against the backend in the same pattern as CarService. Each call builds its
 * own HttpClient with the Bearer token from Settings.AccessToken, then POSTs a GasModel as JSON or
 * GETs JSON, and swallows every exception after reporting it to App Center Crashes. Add returns
 * the integer the server sends back, or 0. Update and Delete return true only for a body of
 * exactly "1". The two queries return an empty collection when an exception occurs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MyCar.Helpers;
using MyCar.Models;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;


namespace MyCar.Services
{
    public class GasService
    {

        /// <summary>
        /// The server's body goes through Convert.ToInt32, so "15" becomes 15. A non-success
        /// status, a non-numeric body or any network error all give 0.
        /// </summary>
        public async Task<int> AddGasAsync(GasModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Gas/AddGas", contentPost);
                if (!response.IsSuccessStatusCode)
                {
                    return 0;
                }
                else
                {
                    var responsebody = await response.Content.ReadAsStringAsync();
                    return Convert.ToInt32(responsebody);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Gives true only for a success status whose body is exactly "1"; a body such as "0" or
        /// "true" gives false.
        /// </summary>
        public async Task<bool> UpdateGasAsync(GasModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Gas/UpdateGas", contentPost);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                else
                {
                    var responsebody = await response.Content.ReadAsStringAsync();
                    return (responsebody.Equals("1") ? true : false);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Unlike DeleteCarAsync, this sends the whole model unchanged and does not modify the
        /// caller's object. Success again means exactly "1".
        /// </summary>
        public async Task<bool> DeleteGasAsync(GasModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Gas/DeleteGas", contentPost);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                else
                {
                    var responsebody = await response.Content.ReadAsStringAsync();
                    return (responsebody.Equals("1") ? true : false);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Fetches fuel records for a car and ID within a date range. The range falls back to
        /// today, formatted with the invariant culture as MM/dd/yyyy, only when both bounds are
        /// empty. A JSON body of null is returned as null, while any exception gives an empty
        /// collection.
        /// </summary>
        public async Task<ObservableCollection<GasModel>> GetGasAsync(string CarID, string ID, string FromDate = "", string ToDate = "")
        {
            try
            {
                if (String.IsNullOrEmpty(FromDate) && String.IsNullOrEmpty(ToDate))
                {
                    FromDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    ToDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);

                var response = await client.GetStringAsync($"{Globals.BASE_URL}/api/Gas/GetGas?carID={CarID}&ID={ID}&FromDate={FromDate}&ToDate={ToDate}");
                var result = JsonConvert.DeserializeObject<ObservableCollection<GasModel>>(response);
                return result;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new ObservableCollection<GasModel>();
            }
        }

        /// <summary>
        /// Returns the fuel types the server lists for one car, deserialized straight into
        /// TypeModel items. A JSON null body is returned as null, and any exception gives an empty
        /// list.
        /// </summary>
        public async Task<List<TypeModel>> GetGasTypeAsync(string CarID)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);

                var response = await client.GetStringAsync($"{Globals.BASE_URL}/api/GasType/GetGasTypeByCarID?carID={CarID}");
                return JsonConvert.DeserializeObject<List<TypeModel>>(response); ;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<TypeModel>();
            }
        }
    }
}
