/*
 * Talks to the maintenance and odometer-check endpoints the same way as the other services. Each
 * call builds its own HttpClient with the Bearer token from Settings.AccessToken, sends and reads
 * JSON through Newtonsoft.Json, and reports every exception to App Center Crashes before returning
 * a neutral result. Alongside add, update, delete and a date-ranged list call, CheckOdometer sends
 * a car ID and odometer reading. It hands back the server's OdometerModel with its Actual and
 * Expected lists always non-null and sorted by Date, so screens can bind them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MyCar.Helpers;
using MyCar.Models;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.ObjectModel;

namespace MyCar.Services
{
    public class MaintenanceService
    {
        /// <summary>
        /// Returns the body converted with Convert.ToInt32, for example "7" becomes 7. A
        /// non-success status, a non-numeric body or an exception gives 0.
        /// </summary>
        public async Task<int> AddMaintenanceAsync(MaintenanceModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Maintenance/AddMaintenance", contentPost);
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
        /// Gives true only for a success status whose body is exactly "1"; anything else, including
        /// an exception, gives false.
        /// </summary>
        public async Task<bool> UpdateMaintenanceAsync(MaintenanceModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Maintenance/UpdateMaintenance", contentPost);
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
        /// Sends the full model as it is, and success needs exactly "1" in the body.
        /// </summary>
        public async Task<bool> DeleteMaintenanceAsync(MaintenanceModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Maintenance/DeleteMaintenance", contentPost);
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
        /// Queries maintenance entries for a car and ID between two dates. When both dates are
        /// empty, both become today in the device's local time, formatted as MM/dd/yyyy with the
        /// invariant culture.
        /// </summary>
        public async Task<ObservableCollection<MaintenanceModel>> GetMaintenanceAsync(string CarID, string ID, string FromDate = "", string ToDate = "")
        {
            try
            {
                if(String.IsNullOrEmpty(FromDate) && String.IsNullOrEmpty(ToDate))
                {
                    FromDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    ToDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                var response = await client.GetStringAsync($"{Globals.BASE_URL}/api/Maintenance/GetMaintenance?carID={CarID}&ID={ID}&FromDate={FromDate}&ToDate={ToDate}");
                ObservableCollection<MaintenanceModel> result = JsonConvert.DeserializeObject<ObservableCollection<MaintenanceModel>>(response);

                // A JSON body of null yields null here, while an exception yields an empty
                // collection, so callers have to handle both.
                if (result == null)
                    return null;
                return result;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new ObservableCollection<MaintenanceModel>();
            }
            
        }

        /// <summary>
        /// Both arguments go into the query string as given. Every path returns a non-null
        /// OdometerModel whose two lists are non-null.
        /// </summary>
        public async Task<OdometerModel> CheckOdometer(string CarID,string Odometer)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                var response = await client.GetStringAsync($"{Globals.BASE_URL}/api/CheckODOMeter/GetCheckODOMeter?carID={CarID}&ODOMeter={Odometer}");
                var result = JsonConvert.DeserializeObject<OdometerModel>(response);

                // A null reply is turned into a model with two empty lists and returned early;
                // there is nothing to sort.
                if (result == null)
                {
                    result = new OdometerModel();
                    result.Expected = new List<MaintenanceModel>();
                    result.Actual = new List<MaintenanceModel>();
                    return result;
                }
                // Each list is filled in separately, because the server may send one list without
                // the other.
                if (result.Actual == null)
                    result.Actual = new List<MaintenanceModel>();

                if (result.Expected == null)
                    result.Expected = new List<MaintenanceModel>();

                // OrderBy is a stable sort, so entries with the same Date keep the server's order.
                // Each list is replaced by a new sorted list rather than sorted in place.
                result.Actual = result.Actual.OrderBy(x => x.Date).ToList();
                result.Expected = result.Expected.OrderBy(x => x.Date).ToList();
                return result;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // The error result has the same shape as a null reply, two empty lists, so callers
                // can iterate without null checks.
                return new OdometerModel { Actual = new List<MaintenanceModel>(), Expected = new List<MaintenanceModel>() };
            }
        }
    }
}
