// Stand-in for the driver-management API gateway the app calls (token URL "<root>/token", gateway
// "<root>/channel/driver-management-v1/"): every call name of UrlStringForCall, worked out in memory
// from the seed in data.json and the shared files under files/. See Program.cs.
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.StaticFiles;

namespace GatewayServer
{
    public static class GatewayApp
    {
        public const string BasePath = "/channel/driver-management-v1";

        /// <summary>
        /// Builds the gateway with fresh state from data.json (dataPath, or the one next to the
        /// assembly, or the project's). Listens on http://127.0.0.1:5080 unless --urls is given.
        /// </summary>
        public static WebApplication Build(string[] args, string dataPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var s = Store.Load(dataPath ?? FindData());
            var app = builder.Build();

            // Every gateway call needs a token this server issued; calls run one at a time.
            var gate = new SemaphoreSlim(1, 1);
            app.Use(async (ctx, next) =>
            {
                if (!ctx.Request.Path.StartsWithSegments(BasePath))
                {
                    await next();
                    return;
                }
                var auth = ctx.Request.Headers.Authorization.ToString();
                // Only membership in Tokens is checked, never the expiry time stored beside each
                // token at /token, so in this stub a token keeps working for the whole run even
                // after expires_in has passed, whereas an OAuth 2.0 access token is meant to last
                // only for its stated lifetime.
                if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !s.Tokens.ContainsKey(auth.Substring(7).Trim()))
                {
                    // This stub sends a bare 401 with no WWW-Authenticate header, unlike a
                    // bearer-token resource server, which names the Bearer scheme in that header
                    // when it refuses a request.
                    ctx.Response.StatusCode = 401;
                    return;
                }
                await gate.WaitAsync();
                try { await next(); }
                finally { gate.Release(); }
            });

            #region Token

            app.MapPost("/token", async (HttpRequest req) =>
            {
                if (!req.HasFormContentType)
                    return Results.Json(new { error = "invalid_request" }, statusCode: 400);
                var f = await req.ReadFormAsync();
                if (f["grant_type"] != "client_credentials")
                    return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                if (f["client_id"] != s.ClientId || f["client_secret"] != s.ClientSecret)
                    return Results.Json(new { error = "invalid_client" }, statusCode: 401);
                var token = Guid.NewGuid().ToString("N");
                s.Tokens[token] = DateTime.Now.AddSeconds(s.TokenSeconds);
                return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = s.TokenSeconds });
            });

            #endregion

            var api = app.MapGroup(BasePath);

            #region Users

            api.MapPost("Users/Login", (JsonElement b) =>
            {
                var d = s.Drivers.FirstOrDefault(x => x.DriverNumber == Str(b, "DriverNumber")?.Trim());
                if (d == null || d.Pin != Str(b, "Pin"))
                    return Bad("Invalid PIN or Driver Number");
                return Results.Ok(new { d.FirstName, d.LastName, d.DriverNumber, d.DefaultCenter, d.ID });
            });

            api.MapPost("Users/LoginAzure", (JsonElement b) =>
            {
                var userName = Str(b, "UserName")?.Trim();
                if (string.IsNullOrEmpty(userName))
                    return Bad("UserName is required");
                var u = s.Staff.FirstOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase));
                if (u == null)
                {
                    u = new StaffUser { UserName = userName, ID = NewUserId(s), DefaultCenter = "-1" };
                    u.NotificationID = (int.Parse(u.ID) + 10000).ToString();
                    s.Staff.Add(u);
                }
                u.FirstName = Str(b, "FirstName") ?? u.FirstName ?? "";
                u.LastName = Str(b, "LastName") ?? u.LastName ?? "";
                return Results.Ok(new { u.ID, u.NotificationID, u.FirstName, u.LastName, u.DefaultCenter });
            });

            api.MapPost("Users/Register", (JsonElement b) =>
            {
                string number = Str(b, "DriverNumber")?.Trim(), pin = Str(b, "Pin"), email = Str(b, "Email")?.Trim(), last = Str(b, "LastName")?.Trim();
                if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(last) || pin == null || pin.Length != 4 || !pin.All(char.IsDigit))
                    return Bad("Driver number, 4-digit PIN, email and last name are required");
                if (s.Drivers.Any(x => x.DriverNumber == number))
                    return Bad("Driver number is already registered");
                s.Drivers.Add(new Driver { ID = NewUserId(s), DriverNumber = number, Pin = pin, Email = email, FirstName = "", LastName = last, DefaultCenter = "-1" });
                return Results.Ok(true);
            });

            api.MapPost("Users/ForgotPin", (JsonElement b) =>
            {
                var d = s.Drivers.FirstOrDefault(x => x.DriverNumber == Str(b, "DriverNumber")?.Trim());
                if (d == null || !SameText(d.Email, Str(b, "Email")) || !SameText(d.LastName, Str(b, "LastName")))
                    return Bad("No driver matches that number, last name and email");
                return Results.Ok(true);
            });

            api.MapGet("Users/RouteSubscriptions", (HttpRequest req) =>
                Results.Ok(s.RouteSubscriptions.Where(x => x.UserId == Q(req, "userId")).OrderBy(x => x.TalmemexCenterNo).ThenBy(x => x.Route)
                    .Select(x => new { UserRouteSubscriptionId = x.Id, x.UserId, x.TalmemexCenterNo, x.Route, ApplicationTypeId = 101 }).ToList()));

            // Adds the subscription when the center runs a route with that number ("If Route exists it will be added").
            api.MapPost("Users/SubscribeToRoute", (JsonElement b) =>
            {
                string user = Str(b, "UserId"), route = Str(b, "Route")?.Trim().ToUpperInvariant();
                int center = Int(b, "TalmemexCenterNo");
                if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(route))
                    return Bad("UserId and Route are required");
                bool exists = s.Routes.Any(r => r.TalmemexCenterNo == center.ToString() && string.Equals(r.RouteNumber, route, StringComparison.OrdinalIgnoreCase));
                if (exists && !s.RouteSubscriptions.Any(x => x.UserId == user && x.TalmemexCenterNo == center && x.Route == route))
                    s.RouteSubscriptions.Add(new Subscription { Id = s.NextId(), UserId = user, TalmemexCenterNo = center, Route = route });
                return Results.Ok(true);
            });

            api.MapDelete("Users/UnSubscribeToRoute", (HttpRequest req) =>
            {
                int removed = s.RouteSubscriptions.RemoveAll(x => x.Id.ToString() == Q(req, "id"));
                return removed > 0 ? Results.Ok(true) : Results.NotFound();
            });

            #endregion

            #region Centers and lookups

            api.MapGet("Centers", () => Results.Ok(s.Centers.Select(c => new { c.Description2, c.TalmemexCenterNo }).ToList()));

            api.MapGet("CenterPhoneTypes/CenterNumber/{center}", (string center) =>
                Results.Ok((s.FindCenter(center)?.Phones ?? new List<Phone>())
                    .Select(p => new { TalmemexCenterNo = int.Parse(center), p.PhoneNumber, p.PhoneTypeID }).ToList()));

            // Every center serves every concept.
            api.MapGet("Concepts/Concept/{center}", (string center) =>
                Results.Ok(s.FindCenter(center) == null ? new List<object>() :
                    s.Concepts.Select(k => (object)new { k.ConceptId, k.Concept, k.ConceptCode, TalmemexCenterNo = center }).ToList()));

            #endregion

            #region Customers

            api.MapGet("Customers/BillToShipTo/{center}/{billTo:int}/{shipTo:int}", (string center, int billTo, int shipTo) =>
            {
                var c = s.FindCustomer(center, billTo, shipTo);
                return c == null ? Results.NotFound() : Results.Ok(s.LocationJson(c));
            });

            api.MapGet("Customers/SearchExtended", (HttpRequest req) =>
            {
                string center = Q(req, "centerNumber"), concept = Q(req, "concept"), billTo = Q(req, "billTo"), shipTo = Q(req, "shipTo"),
                    number = Q(req, "customerNumber"), store = Q(req, "storeNumber"), name = Q(req, "customerName"),
                    city = Q(req, "city"), state = Q(req, "state"), zip = Q(req, "zip");
                var found = s.Customers.Where(c =>
                    (center == null || c.TalmemexCenterNo == center)
                    && (concept == null || Has(s.Concepts.FirstOrDefault(k => k.ConceptId == c.ConceptId)?.Concept, concept))
                    && (billTo == null || int.TryParse(billTo, out var b) && c.BillTo == b)
                    && (shipTo == null || int.TryParse(shipTo, out var t) && c.ShipTo == t)
                    // The app sends the customer-name entry here too: it matches the number ("4501-001") or the name.
                    && (number == null || Has($"{c.BillTo}-{c.ShipTo:000}", number) || Has(c.CustomerName, number))
                    && (store == null || Has(c.StoreNumber, store))
                    // The app sends the address entry as customerName: it matches the address line ("55 Canal St").
                    && (name == null || Has(c.Address1, name))
                    && (city == null || Has(c.City, city))
                    && (state == null || Has(c.State, state))
                    && (zip == null || Has(c.Zip, zip)));
                return Results.Ok(found.Select(s.LocationJson).ToList());
            });

            // The app's "fix location": recorded for review, the customer's position is not changed.
            api.MapPost("Customers/CustomerUpdateAddressNotification", (JsonElement b) =>
            {
                var u = new AddressUpdate
                {
                    CenterNumber = Int(b, "CenterNumber"), BillTo = Int(b, "BillTo"), ShipTo = Int(b, "ShipTo"),
                    Latitude = Dbl(b, "Latitude"), Longitude = Dbl(b, "Longitude"), UserName = Str(b, "UserName"), Date = Clock(),
                };
                if (s.FindCustomer(u.CenterNumber.ToString(), u.BillTo, u.ShipTo) == null)
                    return Results.NotFound();
                s.AddressUpdates.Add(u);
                return Results.Ok(true);
            });

            api.MapGet("DriverCustomerComments", (HttpRequest req) =>
                Results.Ok(s.Comments.Where(c => c.BillTo.ToString() == Q(req, "billTo") && c.ShipTo.ToString() == Q(req, "shipTo"))
                    .OrderByDescending(c => c.Date)
                    .Select(c => new
                    {
                        ContentDriverCustomerCommentID = c.Id, c.Author, c.TalmemexCenterNo, BillTo = c.BillTo.ToString(), ShipTo = c.ShipTo.ToString(),
                        c.Comment, LastUpdateDate = c.Date, AS400CreatedByUser = c.Author, AS400UpdatedByUser = c.Author, IsActive = 1,
                    }).ToList()));

            // One note per type 1-4 for the customer, made (empty) the first time it is asked for.
            api.MapGet("DriverArtifacts/DriverArtifacts", (HttpRequest req) =>
            {
                int center = QInt(req, "centerNumber"), billTo = QInt(req, "billTo"), shipTo = QInt(req, "shipTo");
                var list = new List<object>();
                for (int type = 1; type <= 4; type++)
                {
                    var n = s.Notes.FirstOrDefault(x => x.TalmemexCenterNo == center && x.BillTo == billTo && x.ShipTo == shipTo && x.Type == type);
                    if (n == null)
                    {
                        n = new NoteEntry { Id = s.NextId(), TalmemexCenterNo = center, BillTo = billTo, ShipTo = shipTo, Type = type };
                        s.Notes.Add(n);
                    }
                    list.Add(new { DriverArtifactId = n.Id, n.Note, n.UserName, DriverArtifactTypeId = n.Type, LastUpdatedDate = n.Date });
                }
                return Results.Ok(list);
            });

            api.MapPut("DriverArtifacts/SaveDriverArtifact/{id:int}", (int id, JsonElement b) =>
            {
                var n = s.Notes.FirstOrDefault(x => x.Id == id);
                if (n == null)
                    return Results.NotFound();
                n.Note = Str(b, "Note") ?? "";
                n.UserName = Str(b, "UserName") ?? Str(b, "CreatedBy") ?? "";
                n.Date = Clock();
                return Results.Ok(true);
            });

            #endregion

            #region Photos

            api.MapGet("Files/ECMThumbnails", (HttpRequest req) =>
            {
                int billTo = QInt(req, "billTo"), shipTo = QInt(req, "shipTo"), type = QInt(req, "driverArtifactTypeId");
                var thumbs = s.Images.Where(i => i.IsThumb && i.BillTo == billTo && i.ShipTo == shipTo && i.Type == type).OrderBy(i => i.Id).Select(Store.ImageJson).ToList();
                return Results.Ok(thumbs.Count == 0 ? new List<object>() : new List<object> { new { DriverArtifactTypeId = type, Images = thumbs } });
            });

            api.MapGet("Files/ECMImage", (HttpRequest req) =>
            {
                var i = s.Images.FirstOrDefault(x => !x.IsThumb && x.Guid.ToString() == Q(req, "artifactImageGUID")?.ToLowerInvariant());
                return i == null ? Results.NotFound() : Results.Ok(Store.ImageJson(i));
            });

            api.MapPost("Files/UploadECMImage", (JsonElement b) =>
            {
                byte[] data;
                try { data = Convert.FromBase64String(Str(b, "FileData") ?? ""); }
                catch (FormatException) { return Bad("FileData is not base64"); }
                int type = Int(b, "DriverArtifactTypeId");
                if (data.Length == 0 || type < 1 || type > 4)
                    return Bad("FileData and a DriverArtifactTypeId of 1 to 4 are required");
                var full = s.AddImage(new Image
                {
                    TalmemexCenterNo = Int(b, "TalmemexCenterNo"), BillTo = Int(b, "BillTo"), ShipTo = Int(b, "ShipTo"), Type = type,
                    FileName = Str(b, "FileName") ?? "photo.jpg", UserName = Str(b, "UserName"), CreatedBy = Str(b, "CreatedBy"),
                    Date = Clock(), FileData = data,
                });
                return Results.Ok(new { ArtifactImageGuid = full.Guid });
            });

            // Removes the full image and its thumbnail.
            api.MapDelete("Files/ECMImageDelete", (HttpRequest req) =>
            {
                var guid = Q(req, "model.primaryArtifactImageGuid")?.ToLowerInvariant();
                int removed = s.Images.RemoveAll(x => x.PrimaryGuid.ToString() == guid);
                return removed > 0 ? Results.Ok(true) : Results.NotFound();
            });

            #endregion

            #region Push notifications

            api.MapGet("PushNotifications/PushNotificationMessagesApplicationUser", (HttpRequest req) =>
            {
                var user = Q(req, "userId");
                DateTime? from = QDate(req, "filterStartDate"), to = QDate(req, "filterEndDate");
                return Results.Ok(s.Inbox.Where(m => m.UserId == user && (from == null || m.Date.Date >= from) && (to == null || m.Date.Date <= to))
                    .OrderByDescending(m => m.Date)
                    .Select(m =>
                    {
                        var r = s.Routes.FirstOrDefault(x => x.RouteId == m.RouteId);
                        var stop = r == null ? null : s.StopsOf(r).FirstOrDefault(x => x.StopNumber == m.StopNumber);
                        return new
                        {
                            PushNotificationMessageUserEntityId = m.Id.ToString(), PushAttempts = 1, PushNotificationMessageId = (m.Id + 50000).ToString(),
                            m.Title, m.Body,
                            Tag = new { RoutePlanId = (stop?.RoutePlanId ?? 0).ToString(), RouteId = m.RouteId.ToString(), Route = r?.RouteNumber ?? "", StopNumber = m.StopNumber.ToString() },
                            DeviceTypeId = 2, PushNotificationResultTypeId = 1, ApplicationUserId = m.UserId, m.Acknowledged, LastUpdatedDate = m.Date,
                        };
                    }).ToList());
            });

            // Empty body on success: the app parses it as an object.
            api.MapPut("PushNotifications/AcknowledgeNotification", (HttpRequest req) =>
            {
                var m = s.Inbox.FirstOrDefault(x => x.Id.ToString() == Q(req, "id"));
                if (m == null)
                    return Results.NotFound();
                m.Acknowledged = true;
                return Results.Ok();
            });

            // Types 1-3 for the user, made (off) the first time they are asked for.
            api.MapGet("PushNotifications/PushNotificationPreferencesApplicationUser", (HttpRequest req) =>
            {
                var user = Q(req, "userId");
                if (user == null)
                    return Bad("userId is required");
                for (int type = 1; type <= 3; type++)
                    if (!s.Prefs.Any(p => p.UserId == user && p.Type == type))
                        s.Prefs.Add(new Preference { Id = s.NextId(), UserId = user, Type = type });
                return Results.Ok(s.Prefs.Where(p => p.UserId == user).OrderBy(p => p.Type).Select(p => new
                {
                    PushNotificationUserPreferenceId = p.Id, PushNotificationUserPreferenceTypeId = p.Type, PushNotificationUserPreferenceFlag = p.Flag,
                }).ToList());
            });

            api.MapPost("PushNotifications/SavePreference", (JsonElement b) =>
            {
                var p = s.Prefs.FirstOrDefault(x => x.Id == Int(b, "PushNotificationUserPreferenceId"));
                if (p == null)
                    return Results.NotFound();
                if (!bool.TryParse(Str(b, "PushNotificationUserPreferenceFlag"), out var flag))
                    return Bad("PushNotificationUserPreferenceFlag must be true or false");
                p.Flag = flag;
                return Results.Ok(true);
            });

            // The same call turns the alerts for a route on and off.
            api.MapPost("PushNotifications/SubscribeToRoute", (JsonElement b) =>
            {
                string user = Str(b, "UserId");
                int routeId = Int(b, "RouteId");
                if (string.IsNullOrEmpty(user))
                    return Bad("UserId is required");
                if (!s.Routes.Any(r => r.RouteId == routeId))
                    return Results.NotFound();
                if (s.PushSubscriptions.RemoveAll(x => x.UserId == user && x.RouteId == routeId) == 0)
                    s.PushSubscriptions.Add(new PushSubscription { UserId = user, RouteId = routeId });
                return Results.Ok(true);
            });

            // Subscriptions are kept per userId (the notification id); driverId is not needed for that.
            api.MapGet("PushNotifications/SubcribedRoutes", (HttpRequest req) =>
                Results.Ok(s.PushSubscriptions.Where(x => x.UserId == Q(req, "userId"))
                    .Select(x => new { x.RouteId, RoutePlanId = x.RouteId * 1000 }).ToList()));

            #endregion

            #region Routes

            api.MapGet("Routes/Search", (HttpRequest req) =>
            {
                if (!TryWindow(req, out var from, out var to))
                    return Bad("startDate and endDate must be ISO dates");
                string center = Q(req, "centerNumber"), text = Q(req, "nameNumber");
                int? billTo = Q(req, "billTo") == null ? null : QInt(req, "billTo"), shipTo = Q(req, "shipTo") == null ? null : QInt(req, "shipTo");
                var found = s.Routes.Where(r =>
                    (center == null || center == "0" || r.TalmemexCenterNo == center)
                    && (from == null || s.DispatchTime(r) >= from) && (to == null || s.DispatchTime(r) <= to)
                    && (billTo == null && shipTo == null || r.Stops.Any(x => x.Mod != 1 && x.Mod != 4 && (billTo == null || x.BillTo == billTo) && (shipTo == null || x.ShipTo == shipTo)))
                    && (text == null || Has(r.RouteNumber, text) || Has(r.RouteName, text) || Has(s.Name(r.Driver), text) || Has(s.Name(r.Helper), text) || Has(s.Name(r.Secondary), text)));
                return Results.Ok(found.OrderBy(s.DispatchTime).ThenBy(r => r.RouteNumber).Select(r => s.RouteJson(r, false)).ToList());
            });

            api.MapGet("Routes/Employee/Routes/{userId}", (string userId, HttpRequest req) =>
            {
                if (!TryWindow(req, out var from, out var to))
                    return Bad("startDate and endDate must be ISO dates");
                string center = Q(req, "centerNumber");
                var found = s.Routes.Where(r =>
                    (r.Driver == userId || r.Helper == userId || r.Secondary == userId)
                    && (center == null || center == "0" || r.TalmemexCenterNo == center)
                    && (from == null || s.DispatchTime(r) >= from) && (to == null || s.DispatchTime(r) <= to));
                return Results.Ok(found.OrderBy(s.DispatchTime).Select(r => s.RouteJson(r, false)).ToList());
            });

            api.MapGet("Routes/Stop/{routePlanId:int}", (int routePlanId, HttpRequest req) =>
            {
                string center = Q(req, "centerNumber");
                return Results.Ok(s.Routes.Where(r => center == null || center == "0" || r.TalmemexCenterNo == center)
                    .SelectMany(s.StopsOf).Where(x => x.RoutePlanId == routePlanId).ToList());
            });

            api.MapGet("Routes/{routeId:int}", (int routeId, HttpRequest req) =>
            {
                string center = Q(req, "centerNumber");
                var r = s.Routes.FirstOrDefault(x => x.RouteId == routeId && (center == null || center == "0" || x.TalmemexCenterNo == center));
                return r == null ? Results.NotFound() : Results.Ok(s.RouteJson(r, true));
            });

            #endregion

            #region Shared files

            // Paths use "//" between parts: "<FileRoot>//086//Manual.pdf" is files/086/Manual.pdf.
            api.MapGet("Files/DriverFolderFiles", (HttpRequest req) =>
            {
                var parts = ShareParts(s, Q(req, "path"));
                if (parts == null)
                    return Bad("Path is outside the driver share");
                var dir = Path.Combine(new[] { s.FilesDir }.Concat(parts).ToArray());
                if (!Directory.Exists(dir))
                    return Results.Ok(new List<object>());
                var here = s.FileRoot + string.Concat(parts.Select(p => "//" + p));
                var folders = new DirectoryInfo(dir).GetDirectories().Where(d => !d.Name.StartsWith('.')).OrderBy(d => d.Name, StringComparer.Ordinal)
                    .Select(d => new { FileName = d.Name, Path = here + "//" + d.Name, Extension = "", LastUpdatedDate = Local(d.LastWriteTime) });
                var files = new DirectoryInfo(dir).GetFiles().Where(f => !f.Name.StartsWith('.')).OrderBy(f => f.Name, StringComparer.Ordinal)
                    .Select(f => new { FileName = Path.GetFileNameWithoutExtension(f.Name), Path = here, Extension = f.Extension.ToLowerInvariant(), LastUpdatedDate = Local(f.LastWriteTime) });
                return Results.Ok(folders.Concat(files).ToList());
            });

            api.MapGet("Files/DownloadDriverPortalFile", (HttpRequest req) =>
            {
                var parts = ShareParts(s, Q(req, "path"));
                if (parts == null || parts.Length == 0)
                    return Bad("Path is outside the driver share");
                var file = Path.GetFullPath(Path.Combine(new[] { s.FilesDir }.Concat(parts).ToArray()));
                if (!File.Exists(file))
                    return Results.NotFound();
                if (!new FileExtensionContentTypeProvider().TryGetContentType(file, out var type))
                    type = "application/octet-stream";
                return Results.File(file, type);
            });

            #endregion

            return app;
        }

        #region Helpers

        /// <summary>data.json next to the assembly, else in the project folder (stubs/GatewayServer).</summary>
        static string FindData()
        {
            var here = Path.Combine(AppContext.BaseDirectory, "data.json");
            if (File.Exists(here))
                return here;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                foreach (var candidate in new[] { Path.Combine(dir.FullName, "GatewayServer.csproj"), Path.Combine(dir.FullName, "stubs", "GatewayServer", "GatewayServer.csproj") })
                    if (File.Exists(candidate))
                        return Path.Combine(Path.GetDirectoryName(candidate), "data.json");
            }
            throw new FileNotFoundException("data.json of the gateway replacement not found");
        }

        /// <summary>The folders under FileRoot named by a share path; null when it is outside.</summary>
        static string[] ShareParts(Store s, string path)
        {
            if (path == null)
                return Array.Empty<string>();
            if (!path.StartsWith(s.FileRoot, StringComparison.OrdinalIgnoreCase))
                return null;
            var rest = path.Substring(s.FileRoot.Length);
            if (rest.Length > 0 && rest[0] != '/' && rest[0] != '\\')
                return null;
            var parts = rest.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Any(p => p == ".." || p == ".") ? null : parts;
        }

        static string NewUserId(Store s) =>
            (s.Drivers.Select(d => d.ID).Concat(s.Staff.Select(u => u.ID)).Select(id => int.TryParse(id, out var n) ? n : 0).DefaultIfEmpty(20000).Max() + 1).ToString();

        /// <summary>Times go out without an offset, as the seed's do.</summary>
        static DateTime Local(DateTime t) => DateTime.SpecifyKind(t, DateTimeKind.Unspecified);

        static DateTime Clock() => Local(DateTime.Now);

        static IResult Bad(string message) => Results.Text(message, "text/plain", statusCode: 400);

        static bool SameText(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool Has(string value, string part) => value != null && value.Contains(part.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>A query value, or null when missing or blank.</summary>
        static string Q(HttpRequest req, string name)
        {
            var v = req.Query[name].ToString();
            return string.IsNullOrWhiteSpace(v) ? null : v.Trim();
        }

        static int QInt(HttpRequest req, string name) => int.TryParse(Q(req, name), out var n) ? n : -1;

        /// <summary>The inbox filter dates, sent as MM/dd/yyyy.</summary>
        static DateTime? QDate(HttpRequest req, string name) =>
            DateTime.TryParseExact(Q(req, name), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

        /// <summary>The dispatch window: ISO times (the app sends UTC with Z), as local times.</summary>
        static bool TryWindow(HttpRequest req, out DateTime? from, out DateTime? to)
        {
            from = to = null;
            foreach (var name in new[] { "startDate", "endDate" })
            {
                var v = Q(req, name);
                if (v == null)
                    continue;
                if (!DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d))
                    return false;
                var local = Local(d.ToLocalTime());
                if (name == "startDate") from = local; else to = local;
            }
            return true;
        }

        /// <summary>A body member by name (any case) as text: strings as they are, numbers and booleans as written.</summary>
        static string Str(JsonElement b, string name)
        {
            if (b.ValueKind != JsonValueKind.Object)
                return null;
            foreach (var p in b.EnumerateObject())
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    return p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
                        : p.Value.ValueKind == JsonValueKind.Null ? null : p.Value.GetRawText();
            return null;
        }

        static int Int(JsonElement b, string name) => int.TryParse(Str(b, name), out var n) ? n : 0;

        static double Dbl(JsonElement b, string name) => double.TryParse(Str(b, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0;

        #endregion
    }
}
