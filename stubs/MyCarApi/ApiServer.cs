// Stands in for the MyCar web API (token, account and /api/... endpoints of 002's services), held in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace MyCarApi
{
    public static class ApiServer
    {
        internal static WebApplication App;

        // Starts a server on 127.0.0.1 (port 0 = a free one) and returns "http://127.0.0.1:PORT/"; it is empty, or holds
        // what dataFile (JSON) holds and writes every change back to it.
        public static async Task<string> StartAsync(int port = 0, string dataFile = null)
        {
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            builder.Services.AddRoutingCore();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            App = builder.Build();
            new Api(dataFile).Map(App);
            await App.StartAsync();
            return App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";
        }

        // Stops the running server, if one runs.
        public static async Task StopAsync()
        {
            if (App == null)
                return;
            await App.StopAsync();
            await App.DisposeAsync();
            App = null;
        }
    }

    // What the server keeps: the accounts with their records, the Google ids it gave and the last record id.
    class Data
    {
        public Dictionary<string, User> Users = new Dictionary<string, User>();
        public Dictionary<string, string> GoogleIds = new Dictionary<string, string>();
        public int NextId;
    }

    class User
    {
        public string Id, Email, Password;
        public JsonObject Info;
        public Dictionary<string, List<JsonObject>> Lists = new Dictionary<string, List<JsonObject>>();
    }

    class Api
    {
        // The one password the app sends for every Facebook/Google account (LoginService.LoginFacebookAsync).
        const string SocialPassword = "<SOCIAL_LOGIN_PASSWORD>";

        static readonly Dictionary<string, string[]> Brands = new Dictionary<string, string[]>
        {
            ["Toyota"] = new[] { "Corolla", "Camry", "Yaris", "Land Cruiser" },
            ["BMW"] = new[] { "BMW", "3 Series", "5 Series", "X5" },
            ["Mercedes-Benz"] = new[] { "C-Class", "E-Class", "S-Class" },
            ["Hyundai"] = new[] { "Accent", "Elantra", "Sonata" },
            ["Kia"] = new[] { "Rio", "Cerato", "Sportage" },
            ["Nissan"] = new[] { "Sunny", "Altima", "Patrol" },
            ["Land Rover"] = new[] { "Defender", "Discovery", "Range Rover" },
        };
        // Gas type "9" is the one the app treats as "Other".
        static readonly object[] GasTypes =
        {
            new { ID = "1", Type = "Gasoline 91", TypeAr = "بنزين 91" },
            new { ID = "2", Type = "Gasoline 95", TypeAr = "بنزين 95" },
            new { ID = "3", Type = "Diesel", TypeAr = "ديزل" },
            new { ID = "4", Type = "LPG", TypeAr = "غاز" },
            new { ID = "9", Type = "Other", TypeAr = "أخرى" },
        };
        // Ids as MainViewModel reads them: 1 every day, 2 every week, 3 every 30 days, 4 every 365 days.
        static readonly object[] RepeatTypes =
        {
            new { ID = "1", Type = "Daily", TypeAr = "يومي" },
            new { ID = "2", Type = "Weekly", TypeAr = "أسبوعي" },
            new { ID = "3", Type = "Monthly", TypeAr = "شهري" },
            new { ID = "4", Type = "Yearly", TypeAr = "سنوي" },
        };
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

        static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };
        readonly string file;
        readonly Data data = new Data();
        readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
        readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        public Api(string dataFile)
        {
            file = dataFile;
            if (File.Exists(file))
                data = JsonSerializer.Deserialize<Data>(File.ReadAllText(file), Fields);
            data.Users = new Dictionary<string, User>(data.Users, StringComparer.OrdinalIgnoreCase);
        }

        Dictionary<string, User> users => data.Users;
        Dictionary<string, string> googleIds => data.GoogleIds;

        public void Map(WebApplication app)
        {
            var all = app.MapGroup("").AddEndpointFilter(async (c, next) =>
            {
                await gate.WaitAsync();
                try
                {
                    var result = await next(c);
                    if (file != null && c.HttpContext.Request.Method == "POST")
                        File.WriteAllText(file, JsonSerializer.Serialize(data, Fields));
                    return result;
                }
                finally { gate.Release(); }
            });

            // OAuth password grant, answered as the ASP.NET Web API token endpoint does.
            all.MapPost("/Token", async (HttpContext c) =>
            {
                var f = await c.Request.ReadFormAsync();
                if ((string)f["grant_type"] != "password")
                    return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                if (!users.TryGetValue((string)f["username"] ?? "", out var u) || u.Password != (string)f["password"])
                    return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
                // Tokens are random strings held only in this process's memory and never written
                // to dataFile, so a restart forgets them, and none ever expires, whatever
                // expires_in says.
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = u;
                return Results.Json(new { access_token = token, token_type = "bearer", expires_in = 1209599, userName = u.Email });
            });
            all.MapPost("/api/Account/Register", (JsonObject b) =>
            {
                string email = (string)b["Email"], password = (string)b["Password"];
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || password != (string)b["ConfirmPassword"] || users.ContainsKey(email))
                    return Results.BadRequest();
                AddUser(email, password);
                return Results.Ok();
            });
            // Social sign-in: the account is the e-mail with the shared social password; an existing one is kept.
            all.MapPost("/api/Account/RegisterByToken", (JsonObject b) =>
            {
                string email = (string)b["Email"];
                if (string.IsNullOrEmpty(email))
                    return Results.BadRequest();
                if (!users.ContainsKey(email))
                    AddUser(email, SocialPassword);
                return Results.Ok();
            });
            all.MapGet("/logo/{name}-logo.png", (string name) =>
                Brands.Keys.Any(k => k.Replace(' ', '-') == name) ? Results.Bytes(Png, "image/png") : Results.NotFound());
            // Google's user info: the sign-in stand-in hands in "google:<email>" as the access token.
            all.MapGet("/oauth2/v1/userinfo", (HttpContext c) =>
            {
                string h = c.Request.Headers.Authorization;
                if (h == null || !h.StartsWith("Bearer google:"))
                    return Results.Unauthorized();
                string email = h.Substring(14);
                if (!googleIds.TryGetValue(email, out var id))
                    googleIds[email] = id = (100000000000000000000m + googleIds.Count + 1).ToString();
                // Only id, email and verified_email are returned, whereas Google's user info also
                // carries profile fields such as the name when that scope was granted.
                return Results.Json(new { id, email, verified_email = true });
            });

            var api = all.MapGroup("/api").AddEndpointFilter(async (c, next) =>
                Me(c.HttpContext) == null ? Results.Unauthorized() : await next(c));

            api.MapGet("/BrandType/GetAllBrandType", () => Brands.Keys.Select((n, i) => new { ID = (i + 1).ToString(), Name = n }));
            api.MapGet("/BrandType/GetAllModel", (string brand) => Brands.TryGetValue(brand ?? "", out var m) ? m : new string[0]);
            api.MapGet("/GasType/GetGasTypeByCarID", () => GasTypes);
            api.MapGet("/RepeatType/GetRepeatType", () => RepeatTypes);

            // Cars and the four kinds of records: stored as the app sends them, per user; adds answer the new id,
            // updates and deletes answer 1 (0 when the id is not the user's).
            foreach (string kind in new[] { "Car", "Gas", "Oil", "Maintenance", "Repeat" })
            {
                api.MapPost($"/{kind}/Add{kind}", (HttpContext c, JsonObject b) =>
                {
                    b["ID"] = (++data.NextId).ToString();
                    if (kind == "Car")
                        b["UserID"] = Me(c).Id;
                    List(c, kind).Add(b);
                    return data.NextId;
                });
                api.MapPost($"/{kind}/Update{kind}", (HttpContext c, JsonObject b) =>
                {
                    var list = List(c, kind);
                    int i = list.FindIndex(o => (string)o["ID"] == (string)b["ID"]);
                    if (i < 0)
                        return 0;
                    if (kind == "Car")
                        b["UserID"] = Me(c).Id;
                    list[i] = b;
                    return 1;
                });
                api.MapPost($"/{kind}/Delete{kind}", (HttpContext c, JsonObject b) =>
                {
                    string id = (string)b["ID"];
                    int n = List(c, kind).RemoveAll(o => (string)o["ID"] == id);
                    if (kind == "Car")
                        foreach (var list in Me(c).Lists.Values)
                            list.RemoveAll(o => (string)o["CarID"] == id);
                    return n;
                });
            }
            api.MapGet("/Car/GetAllCarByUserID", (HttpContext c) => List(c, "Car"));
            api.MapGet("/Gas/GetGas", (HttpContext c, string carID, string ID, string FromDate, string ToDate) => Find(c, "Gas", carID, ID, FromDate, ToDate));
            api.MapGet("/Oil/GetOil", (HttpContext c, string carID, string ID, string FromDate, string ToDate) => Find(c, "Oil", carID, ID, FromDate, ToDate));
            api.MapGet("/Maintenance/GetMaintenance", (HttpContext c, string carID, string ID, string FromDate, string ToDate) => Find(c, "Maintenance", carID, ID, FromDate, ToDate));
            api.MapGet("/Repeat/GetRepeat", (HttpContext c, string carID, string ID) => Find(c, "Repeat", carID, ID, null, null));
            // Reminders recur, so they are listed by car only, not by their start date.
            api.MapGet("/Gas/GetAllOperation", (HttpContext c, string carID, string ID, string FromDate, string ToDate) => new
            {
                Gasls = Find(c, "Gas", carID, ID, FromDate, ToDate),
                Oillst = Find(c, "Oil", carID, ID, FromDate, ToDate),
                Repeatlst = Find(c, "Repeat", carID, ID, null, null),
                Maintenancelst = Find(c, "Maintenance", carID, ID, FromDate, ToDate),
            });
            // Rule: per maintenance Item, the latest record at or below the asked odometer counts; it is due (Expected)
            // once its Odometer + Distance (the service interval) is reached, else done (Actual); later records are left out.
            api.MapGet("/CheckODOMeter/GetCheckODOMeter", (HttpContext c, string carID, string ODOMeter) =>
            {
                double at = Num(ODOMeter);
                var latest = Find(c, "Maintenance", carID, null, null, null).Where(o => Num((string)o["Odometer"]) <= at)
                    .GroupBy(o => (string)o["Item"]).Select(g => g.OrderBy(o => Num((string)o["Odometer"])).Last()).ToList();
                var due = latest.Where(o => Num((string)o["Distance"]) > 0 && Num((string)o["Odometer"]) + Num((string)o["Distance"]) <= at).ToList();
                return new { Actual = latest.Except(due).ToList(), Expected = due };
            });
            api.MapGet("/UserInfo/GetUserInfoByUserID", (HttpContext c) => Me(c).Info);
            api.MapPost("/UserInfo/UpdateUserInfo", (HttpContext c, JsonObject b) =>
            {
                var u = Me(c);
                b["ID"] = u.Id;
                b["UserID"] = u.Id;
                u.Info = b;
                return 1;
            });
        }

        void AddUser(string email, string password) =>
            users[email] = new User { Id = Guid.NewGuid().ToString(), Email = email, Password = password };

        User Me(HttpContext c)
        {
            string h = c.Request.Headers.Authorization;
            return h != null && h.StartsWith("Bearer ") && tokens.TryGetValue(h.Substring(7), out var u) ? u : null;
        }

        List<JsonObject> List(HttpContext c, string kind)
        {
            var lists = Me(c).Lists;
            return lists.TryGetValue(kind, out var l) ? l : lists[kind] = new List<JsonObject>();
        }

        // Records of the car (ID "0" = all of them), with From/To ("MM/dd/yyyy", as the app sends them) inclusive by day.
        List<JsonObject> Find(HttpContext c, string kind, string carID, string id, string from, string to) =>
            List(c, kind).Where(o => (string)o["CarID"] == carID && (id == null || id == "0" || (string)o["ID"] == id)
                && (from == null || Day(o) >= Date(from) && Day(o) <= Date(to))).ToList();

        static DateTime Day(JsonObject o) => o["Date"].GetValue<DateTime>().Date;

        static DateTime Date(string s) => DateTime.ParseExact(s, "MM/dd/yyyy", CultureInfo.InvariantCulture);

        static double Num(string s) => double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : 0;
    }
}
