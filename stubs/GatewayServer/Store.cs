// Stand-in for the driver-management API gateway (see Program.cs): the in-memory data behind
// GatewayApp, seeded from data.json. Seed dates are offsets (days, hours) from the moment the store
// is created, so the same seed gives routes for "today" and "tomorrow" on any day.
using System.Collections.Concurrent;
using System.Text.Json;

namespace GatewayServer
{
    #region Seed and state types

    public class Phone { public string PhoneNumber { get; set; } public int PhoneTypeID { get; set; } }

    public class Center
    {
        public string TalmemexCenterNo { get; set; }
        public string Description2 { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public List<Phone> Phones { get; set; } = new();
    }

    public class ConceptEntry { public int ConceptId { get; set; } public string Concept { get; set; } public string ConceptCode { get; set; } }

    public class Driver
    {
        public string ID { get; set; }
        public string DriverNumber { get; set; }
        public string Pin { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string DefaultCenter { get; set; }
    }

    public class StaffUser
    {
        public string ID { get; set; }
        public string NotificationID { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DefaultCenter { get; set; }
    }

    public class Customer
    {
        public string TalmemexCenterNo { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public int ConceptId { get; set; }
        public string CustomerName { get; set; }
        public string StoreNumber { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string EmailAddress { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int[] Window { get; set; } = { 6, 10 };
    }

    public class Route
    {
        public int RouteId { get; set; }
        public string TalmemexCenterNo { get; set; }
        public string RouteNumber { get; set; }
        public string RouteName { get; set; }
        public int Day { get; set; }
        public double Hour { get; set; }
        public int AdjustMinutes { get; set; }
        public string Driver { get; set; }
        public string Helper { get; set; }
        public string Secondary { get; set; }
        public string Trailer { get; set; }
        public int Stage { get; set; }
        public string StageStatus { get; set; }
        public int Percent { get; set; }
        /// <summary>How many of the kept stops (in stop order) have been delivered.</summary>
        public int Delivered { get; set; }
        public List<Stop> Stops { get; set; } = new();
    }

    public class Stop
    {
        public int N { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public double Hours { get; set; }
        public int Mod { get; set; }
        public int NoOrder { get; set; }
        /// <summary>Shared plan id of a stop moved between routes; 0 gives RouteId * 1000 + N.</summary>
        public int Plan { get; set; }
        public double[] Cases { get; set; }
        public double[] Weight { get; set; }
        public double[] Cubes { get; set; }
    }

    public class CommentEntry
    {
        public int Id { get; set; }
        public int TalmemexCenterNo { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public string Author { get; set; }
        public string Comment { get; set; }
        public int Days { get; set; }
        public DateTime Date { get; set; }
    }

    public class NoteEntry
    {
        public int Id { get; set; }
        public int TalmemexCenterNo { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public int Type { get; set; }
        public string Note { get; set; } = "";
        public string UserName { get; set; } = "";
        public int Days { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>A stored image: a full-size one, or a thumbnail pointing at it by PrimaryGuid.</summary>
    public class Image
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public Guid PrimaryGuid { get; set; }
        public bool IsThumb { get; set; }
        public int TalmemexCenterNo { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public int Type { get; set; }
        public string FileName { get; set; }
        public string UserName { get; set; }
        public string CreatedBy { get; set; }
        public int Days { get; set; }
        public DateTime Date { get; set; }
        public byte[] FileData { get; set; }
    }

    public class Message
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public double Hours { get; set; }
        public int RouteId { get; set; }
        public int StopNumber { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public bool Acknowledged { get; set; }
        public DateTime Date { get; set; }
    }

    public class PreferenceSeed { public string UserId { get; set; } public bool[] Flags { get; set; } }

    public class Preference { public int Id; public string UserId; public int Type; public bool Flag; }

    public class Subscription
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public int TalmemexCenterNo { get; set; }
        public string Route { get; set; }
    }

    public class PushSubscription { public string UserId { get; set; } public int RouteId { get; set; } }

    public class AddressUpdate { public int CenterNumber; public int BillTo; public int ShipTo; public double Latitude; public double Longitude; public string UserName; public DateTime Date; }

    /// <summary>One stop as the app reads it (SDPStop); also used for the dispatch (0) and return (999) rows.</summary>
    public class StopJson
    {
        public int RouteId { get; set; }
        public int RoutePlanId { get; set; }
        public int StopNumber { get; set; }
        public string TalmemexCenterNumber { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public string StopStatus { get; set; } = "";
        public int RoutePlanModificationTypeId { get; set; }
        public string CustomerName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime PlannedDeliveryDateTime { get; set; }
        public DateTime AdjustedDeliveryDateTime { get; set; }
        public DateTime TelogisArrivalDeliveryDateTime { get; set; }
        public DateTime TelogisDepartureDeliveryDateTime { get; set; }
        public int NoOrder { get; set; }
        public int OrderNumber { get; set; }
        public double Weight { get; set; }
        public double WeightCooler { get; set; }
        public double WeightFreezer { get; set; }
        public double WeightDry { get; set; }
        public double Cubes { get; set; }
        public double CubesCooler { get; set; }
        public double CubesFreezer { get; set; }
        public double CubesDry { get; set; }
        public double Cases { get; set; }
        public double CasesCooler { get; set; }
        public double CasesFreezer { get; set; }
        public double CasesDry { get; set; }
    }

    #endregion

    public class Store
    {
        #region Data

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public int TokenSeconds { get; set; } = 3600;
        public string FileRoot { get; set; }
        public List<Center> Centers { get; set; } = new();
        public List<ConceptEntry> Concepts { get; set; } = new();
        public List<Driver> Drivers { get; set; } = new();
        public List<StaffUser> Staff { get; set; } = new();
        public List<Customer> Customers { get; set; } = new();
        public List<Route> Routes { get; set; } = new();
        public List<CommentEntry> Comments { get; set; } = new();
        public List<NoteEntry> Notes { get; set; } = new();
        public List<Image> Photos { get; set; } = new();
        public List<Message> Inbox { get; set; } = new();
        public List<PreferenceSeed> Preferences { get; set; } = new();
        public List<Subscription> RouteSubscriptions { get; set; } = new();
        public List<PushSubscription> PushSubscriptions { get; set; } = new();

        public readonly List<Image> Images = new();
        public readonly List<Preference> Prefs = new();
        public readonly List<AddressUpdate> AddressUpdates = new();
        /// <summary>Issued tokens and their expiry (reported to the client, not enforced).</summary>
        public readonly ConcurrentDictionary<string, DateTime> Tokens = new();
        public string FilesDir;
        public DateTime Today, Now;
        int _lastId = 1000;

        #endregion

        public static Store Load(string dataPath)
        {
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            store.FilesDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataPath)), "files");
            store.Now = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            store.Today = store.Now.Date;
            foreach (var c in store.Comments) { c.Id = store.NextId(); c.Date = store.Today.AddDays(-c.Days).AddHours(9); }
            foreach (var n in store.Notes) { n.Id = store.NextId(); n.Date = store.Today.AddDays(-n.Days).AddHours(10); }
            foreach (var m in store.Inbox) { m.Id = store.NextId(); m.Date = store.Now.AddHours(-m.Hours); }
            foreach (var s in store.RouteSubscriptions) s.Id = store.NextId();
            foreach (var p in store.Photos)
            {
                p.Date = store.Today.AddDays(-p.Days).AddHours(11);
                store.AddImage(p);
            }
            foreach (var p in store.Preferences)
                for (int t = 1; t <= 3; t++)
                    store.Prefs.Add(new Preference { Id = store.NextId(), UserId = p.UserId, Type = t, Flag = p.Flags != null && p.Flags.Length >= t && p.Flags[t - 1] });
            return store;
        }

        public int NextId() => ++_lastId;

        #region Lookups and views

        public Center FindCenter(string number) => Centers.FirstOrDefault(c => c.TalmemexCenterNo == number);

        public Customer FindCustomer(string center, int billTo, int shipTo) =>
            Customers.FirstOrDefault(c => c.TalmemexCenterNo == center && c.BillTo == billTo && c.ShipTo == shipTo);

        public string Name(string employeeId)
        {
            var d = Drivers.FirstOrDefault(x => x.ID == employeeId && employeeId != null);
            return d == null ? "" : d.FirstName + " " + d.LastName;
        }

        /// <summary>Adds a full-size image and its thumbnail (same bytes) for a customer and note type.</summary>
        public Image AddImage(Image full)
        {
            full.Id = NextId();
            full.Guid = full.PrimaryGuid = Guid.NewGuid();
            Images.Add(full);
            Images.Add(new Image
            {
                Id = NextId(), Guid = Guid.NewGuid(), PrimaryGuid = full.Guid, IsThumb = true,
                TalmemexCenterNo = full.TalmemexCenterNo, BillTo = full.BillTo, ShipTo = full.ShipTo, Type = full.Type,
                FileName = full.FileName, UserName = full.UserName, CreatedBy = full.CreatedBy, Date = full.Date, FileData = full.FileData,
            });
            return full;
        }

        public static int PlanId(Route r, Stop s) => s.Plan > 0 ? s.Plan : r.RouteId * 1000 + s.N;

        /// <summary>
        /// The stops of a route in order: 0 "Dispatch" at the center, the customer stops, 999 "Return
        /// to Center". Removed (1) and moved-out (4) stops are listed but never delivered or counted.
        /// </summary>
        public List<StopJson> StopsOf(Route r)
        {
            var center = FindCenter(r.TalmemexCenterNo);
            var dispatch = Today.AddDays(r.Day).AddHours(r.Hour);
            var adjust = TimeSpan.FromMinutes(r.AdjustMinutes);
            bool dispatched = r.Stage >= 5, returned = r.Stage == 6 || r.Stage == 7;
            var list = new List<StopJson>();
            StopJson CenterRow(int number, DateTime planned) => new StopJson
            {
                RouteId = r.RouteId, RoutePlanId = r.RouteId * 1000 + number, StopNumber = number, TalmemexCenterNumber = r.TalmemexCenterNo,
                CustomerName = center?.Description2 ?? "", Address = center?.Address ?? "", City = center?.City ?? "", State = center?.State ?? "",
                Zip = center?.Zip ?? "", Phone = center?.Phones.FirstOrDefault()?.PhoneNumber ?? "", Latitude = center?.Latitude ?? 0, Longitude = center?.Longitude ?? 0,
                PlannedDeliveryDateTime = planned, AdjustedDeliveryDateTime = planned + adjust,
            };
            var first = CenterRow(0, dispatch);
            if (dispatched) first.TelogisDepartureDeliveryDateTime = first.AdjustedDeliveryDateTime;
            list.Add(first);
            int delivered = 0;
            var last = dispatch;
            foreach (var s in r.Stops.OrderBy(s => s.N))
            {
                var c = FindCustomer(r.TalmemexCenterNo, s.BillTo, s.ShipTo) ?? new Customer();
                double[] cases = s.Cases ?? new double[3], weight = s.Weight ?? new double[3], cubes = s.Cubes ?? new double[3];
                var planned = dispatch.AddHours(s.Hours);
                if (planned > last) last = planned;
                var row = new StopJson
                {
                    RouteId = r.RouteId, RoutePlanId = PlanId(r, s), StopNumber = s.N, TalmemexCenterNumber = r.TalmemexCenterNo,
                    BillTo = s.BillTo, ShipTo = s.ShipTo, RoutePlanModificationTypeId = s.Mod,
                    CustomerName = c.CustomerName ?? "", Address = c.Address1 ?? "", City = c.City ?? "", State = c.State ?? "", Zip = c.Zip ?? "",
                    Phone = c.Phone ?? "", Latitude = c.Latitude, Longitude = c.Longitude,
                    PlannedDeliveryDateTime = planned, AdjustedDeliveryDateTime = planned + adjust,
                    NoOrder = s.NoOrder, OrderNumber = s.NoOrder == 1 ? 0 : r.RouteId * 100 + s.N,
                    CasesCooler = cases[0], CasesFreezer = cases[1], CasesDry = cases[2], Cases = cases.Sum(),
                    WeightCooler = weight[0], WeightFreezer = weight[1], WeightDry = weight[2], Weight = weight.Sum(),
                    CubesCooler = cubes[0], CubesFreezer = cubes[1], CubesDry = cubes[2], Cubes = cubes.Sum(),
                };
                if (s.Mod != 1 && s.Mod != 4 && delivered < r.Delivered)
                {
                    delivered++;
                    row.TelogisArrivalDeliveryDateTime = row.AdjustedDeliveryDateTime;
                    row.TelogisDepartureDeliveryDateTime = row.AdjustedDeliveryDateTime.AddMinutes(20);
                }
                list.Add(row);
            }
            var back = CenterRow(999, last.AddHours(1));
            if (returned)
            {
                back.TelogisArrivalDeliveryDateTime = back.AdjustedDeliveryDateTime;
                back.TelogisDepartureDeliveryDateTime = back.AdjustedDeliveryDateTime.AddMinutes(15);
            }
            list.Add(back);
            return list;
        }

        public static bool Kept(StopJson s) => s.StopNumber != 0 && s.StopNumber != 999 && s.RoutePlanModificationTypeId != 1 && s.RoutePlanModificationTypeId != 4;

        /// <summary>SDPRoute; RouteStops only with details (search results are summaries).</summary>
        public object RouteJson(Route r, bool withStops)
        {
            var stops = StopsOf(r);
            var kept = stops.Where(Kept).ToList();
            return new
            {
                r.RouteId, r.TalmemexCenterNo, r.RouteName, r.RouteNumber,
                AdjustedDispatchTime = stops[0].AdjustedDeliveryDateTime,
                PlannedDispatchTime = stops[0].PlannedDeliveryDateTime,
                ScheduledDispatchTime = stops[0].PlannedDeliveryDateTime,
                TelogisArrivalDeliveryDateTime = stops[^1].TelogisArrivalDeliveryDateTime,
                TelogisDepartureDeliveryDateTime = stops[0].TelogisDepartureDeliveryDateTime,
                AssignedDriverName = Name(r.Driver),
                SecondaryDriverName = Name(r.Secondary),
                AssignedDriverEmployeeId = r.Driver ?? "",
                AssignedHelperEmployeeId = r.Helper ?? "",
                AssignedHelperName = Name(r.Helper),
                NumberOfStops = kept.Count,
                TotalWeight = (float)kept.Sum(s => s.Weight),
                TotalCases = (float)kept.Sum(s => s.Cases),
                TotalCubes = (float)kept.Sum(s => s.Cubes),
                RouteStage = r.Stage,
                RouteStageStatus = r.StageStatus ?? "",
                RouteStageStatusPercent = r.Percent,
                HasDispatched = r.Stage >= 5,
                RouteWasModified = stops.Any(s => s.RoutePlanModificationTypeId != 0),
                TrailerNumber = r.Trailer ?? "",
                RouteStops = withStops ? stops : null,
            };
        }

        public DateTime DispatchTime(Route r) => Today.AddDays(r.Day).AddHours(r.Hour);

        /// <summary>SDPLocation, with the next delivery: the first kept stop not yet delivered, from today on.</summary>
        public object LocationJson(Customer c)
        {
            var concept = Concepts.FirstOrDefault(k => k.ConceptId == c.ConceptId) ?? new ConceptEntry { Concept = "", ConceptCode = "" };
            var next = Routes.Where(r => r.TalmemexCenterNo == c.TalmemexCenterNo).SelectMany(StopsOf)
                .Where(s => Kept(s) && s.BillTo == c.BillTo && s.ShipTo == c.ShipTo && s.TelogisDepartureDeliveryDateTime == default && s.PlannedDeliveryDateTime >= Today)
                .OrderBy(s => s.PlannedDeliveryDateTime).FirstOrDefault();
            return new
            {
                c.TalmemexCenterNo, concept.Concept, concept.ConceptId, concept.ConceptCode, c.BillTo, c.ShipTo,
                CustomerID = $"{c.TalmemexCenterNo}/{c.BillTo}/{c.ShipTo:000}",
                CustomerNumber = $"{c.BillTo}-{c.ShipTo:000}",
                c.CustomerName, StoreNumber = c.StoreNumber ?? "", AltStoreNumber = "",
                c.Address1, Address2 = "", c.City, c.State, c.Zip, c.Latitude, c.Longitude, c.Phone, c.EmailAddress,
                TimeZoneOffSetFromET = 0, TimeZone = "ET", IsActive = (byte)1,
                DeliveryWindowStart = Today.AddHours(c.Window[0]),
                DeliveryWindowEnd = Today.AddHours(c.Window[1]),
                NextDeliveryDateTime = next?.PlannedDeliveryDateTime ?? default,
                NextRoutePlanId = next?.RoutePlanId ?? 0,
                NextRouteId = next?.RouteId ?? 0,
                Stop = (StopJson)null,
            };
        }

        public static object ImageJson(Image i) => new
        {
            ArtifactImageId = i.Id, ArtifactImageGuid = i.Guid, i.FileData, i.FileName,
            FileType = Path.GetExtension(i.FileName ?? "").TrimStart('.').ToLowerInvariant(),
            PrimaryArtifactImageGuid = i.PrimaryGuid, i.UserName, RecordCreatedDate = i.Date,
        };

        #endregion
    }
}
