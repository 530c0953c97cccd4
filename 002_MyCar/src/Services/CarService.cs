/*
 * Wraps the car and brand endpoints of the backend in async calls. Each call builds a fresh
 * HttpClient, adds Settings.AccessToken as a Bearer header, and then either POSTs the model as
 * JSON or GETs JSON and deserializes it with Newtonsoft.Json. No method throws: every exception is
 * reported to App Center Crashes and replaced by a neutral value, so callers can only spot failure
 * by getting 0, false, null or an empty collection. The token is read each time a request is
 * built, so it has to hold a value the server accepts before any call here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MyCar.Helpers;
using MyCar.Models;
using Newtonsoft.Json;

namespace MyCar.Services
{
    public class CarService
    {

        /// <summary>
        /// Returns the response body passed through Convert.ToInt32, so a body of "42" gives 42. A
        /// non-success status returns 0, and a non-numeric body throws inside the try and also ends
        /// as 0. A result of 0 therefore means nothing usable came back.
        /// </summary>
        public async Task<int> AddCarAsync(CarModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                // StringContent defaults to text/plain, so this header is what marks the
                // serialized model as JSON.
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Car/AddCar", contentPost);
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
        /// Gives true only when the status is a success and the body is exactly the string "1". Any
        /// other body, such as "0", "true" or "1" with quotes or whitespace around it, gives false.
        /// </summary>
        public async Task<bool> UpdateCarAsync(CarModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Car/UpdateCar", contentPost);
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

        public async Task<bool> DeleteCarAsync(CarModel model)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                // These five fields are set to null on the caller's own object before it is
                // serialized. The request then carries only the remaining fields, and the passed
                // model keeps the nulls afterwards, even when the request fails. The result
                // follows the same "1" rule as UpdateCarAsync.
                model.Name = null;
                model.Engine = null;
                model.Color = null;
                model.UserID = null;
                model.Model = null;
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(model));
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await client.PostAsync(Globals.BASE_URL + "/api/Car/DeleteCar", contentPost);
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
        /// No user ID is sent in the query, so which cars come back depends only on the token. A
        /// JSON body of null is returned as null, while any exception gives an empty collection.
        /// </summary>
        public async Task<ObservableCollection<CarModel>> GetCarsAsync()
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);

                var response = await client.GetStringAsync(Globals.BASE_URL + "/api/Car/GetAllCarByUserID");
                ObservableCollection<CarModel> cars = JsonConvert.DeserializeObject<ObservableCollection<CarModel>>(response);
                return cars;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new ObservableCollection<CarModel>();
            }
        }

        /// <summary>
        /// Calls the same endpoint as GetCarsAsync and takes element 0 in the order the server
        /// sent. An empty list, a null body or any exception all give null.
        /// </summary>
        public async Task<CarModel> GetFirstCarAsync()
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);

                var response = await client.GetStringAsync(Globals.BASE_URL + "/api/Car/GetAllCarByUserID");
                ObservableCollection<CarModel> cars = JsonConvert.DeserializeObject<ObservableCollection<CarModel>>(response);
                if (cars == null || cars.Count == 0)
                    return null;
                return cars[0];
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }

        }
        
        /// <summary>
        /// Keeps only the Name of each item, in server order. A JSON body of null makes the foreach
        /// throw, and the catch turns that into an empty list, so every failure reaches the caller
        /// as an empty list.
        /// </summary>
        public async Task<List<string>> GetCarsBrandsAsync()
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);

                var response = await client.GetStringAsync(Globals.BASE_URL + "/api/BrandType/GetAllBrandType");
                List<BrandList> list = JsonConvert.DeserializeObject<List<BrandList>>(response);
                List<string> brands = new List<string>();
                foreach (BrandList temp in list)
                {
                    brands.Add(temp.Name);
                }
                if (brands == null)
                    return null;
                return brands;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<string>();
            }
            
        }

        /// <summary>
        /// The brand is put into the query as given. A null JSON body is mapped to an empty list,
        /// so no path returns null.
        /// </summary>
        public async Task<List<string>> GetCarsModelsAsync(string brand)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);

                var response = await client.GetStringAsync($"{Globals.BASE_URL}/api/BrandType/GetAllModel?brand={brand}");
                List<string> brands = JsonConvert.DeserializeObject<List<string>>(response);
                if (brands == null)
                    return new List<string>();
                return brands;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<string>();
            }

        }

        /// <summary>
        /// Returns the server's RootModel from the GetAllOperation endpoint for one car and ID,
        /// limited to a date range. Any exception gives a new, empty RootModel.
        /// </summary>
        public async Task<RootModel> GetAllAsync(string CarID, string ID, string FromDate = "", string ToDate = "")
        {
            try
            {
                // Both bounds default to today only when both are empty. The date is formatted
                // with the invariant culture, so it is always month/day/four-digit year with
                // slashes, whatever the device locale. If only one bound is empty, it is sent as
                // an empty query value.
                if (String.IsNullOrEmpty(FromDate) && String.IsNullOrEmpty(ToDate))
                {
                    FromDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    ToDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AccessToken);

                var response = await client.GetStringAsync($"{Globals.BASE_URL}/api/Gas/GetAllOperation?carID={CarID}&ID={ID}&FromDate={FromDate}&ToDate={ToDate}");
                var result = JsonConvert.DeserializeObject<RootModel>(response);
                return result;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new RootModel();
            }
        }

    }

    /// <summary>
    /// The shape of one item in the brand list JSON; GetCarsBrandsAsync reads only Name from it.
    /// </summary>
    public class BrandList
    {
        public string ID { get; set; }
        public string Name { get; set; }

    }
}
