// Stands in for the Roam server's mobile REST API (/rest/roam/...): the endpoints the app calls
// through IRoamApi, IRoamLoginApi, IRoamConfigSettingsApi and RoamSearchApiService, and no others.
// It answers from the data folder (users, forms, lists, templates, tasks, notifications) and from
// the records, files and device registrations that earlier calls stored while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;

namespace RoamServer
{
    public static class Program
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static void Main(string[] args)
        {
            var dataFolder = Environment.GetEnvironmentVariable("ROAM_SERVER_DATA");
            Build(args, dataFolder).Run();
        }

        /// <summary>
        /// Starts the server on the given address (e.g. http://127.0.0.1:0 for a free port) with the
        /// data of the given folder, or the Data folder beside the program when it is null.
        /// </summary>
        public static WebApplication Start(string url, string dataFolder = null)
        {
            var app = Build(new[] { "--urls", url }, dataFolder);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private static WebApplication Build(string[] args, string dataFolder)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var data = new RoamData(dataFolder ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            var openId = new OpenId(data);
            Map(app, data, openId);
            openId.Map(app);
            return app;
        }

        private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

        private static IResult Xml(XElement value) => Results.Content(value.ToString(SaveOptions.DisableFormatting), "application/xml");

        private static async Task<string> Body(HttpRequest request) => await new StreamReader(request.Body).ReadToEndAsync();

        private static bool Flag(HttpRequest request, string key) => bool.TryParse(request.Query[key], out var value) && value;

        private static DateTime? Time(string value) =>
            DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time) ? time : null;

        /// <summary>
        /// The user of a Basic (or OpenID Bearer) Authorization header and the status the login answers
        /// with: 401 for no user or a wrong password, 423 for a locked user, 417 for an expired password.
        /// </summary>
        private static (User User, int Status) Authenticate(RoamData data, OpenId openId, HttpRequest request)
        {
            var header = (string)request.Headers.Authorization ?? "";
            if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return Status(openId.UserOf(header[7..].Trim()));
            }
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return (null, 401);
            }
            string[] parts;
            try
            {
                parts = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())).Split(':', 2);
            }
            catch (FormatException)
            {
                return (null, 401);
            }
            var user = data.Users.FirstOrDefault(u => u.Username.Equals(parts[0], StringComparison.OrdinalIgnoreCase));
            if (user == null || parts.Length < 2 || user.Password != parts[1])
            {
                return (null, 401);
            }
            return Status(user);
        }

        private static (User User, int Status) Status(User user) => (user, user == null ? 401 : user.Locked ? 423 : user.PasswordExpired ? 417 : 200);

        private static void Map(WebApplication app, RoamData data, OpenId openId)
        {
            // Every REST call but the configuration ones needs a user who may sign in.
            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value ?? "";
                if (path.StartsWith("/rest/") && !path.StartsWith("/rest/roam/mobileconfig") && !path.StartsWith("/rest/roam/device/i18n"))
                {
                    var (user, status) = Authenticate(data, openId, context.Request);
                    if (status != 200)
                    {
                        context.Response.StatusCode = status;
                        return;
                    }
                    context.Items["user"] = user;
                }
                await next();
            });
            User Current(HttpContext context) => (User)context.Items["user"];

            app.MapGet("/rest/roam/login", () => Json(new { login = "successful" }));

            app.MapGet("/rest/roam/mobileconfig", (HttpRequest request) =>
            {
                var config = data.Config["mobileConfig"].ToObject<MobileConfigResponse>();
                config.OpenIdAuthenticationUrl = openId.Authority(request);
                return Json(config);
            });

            app.MapGet("/rest/roam/mobileconfig/customlogo", () => Results.Text(data.Logo));

            app.MapGet("/rest/roam/device/i18n/translations", (HttpRequest request) =>
            {
                // An unknown language falls back to its neutral one ("de" for "de-AT"), then English.
                var language = (string)request.Query["language"] ?? "";
                var translations = (JObject)data.Config["translations"];
                var texts = (JObject)(translations[language] ?? translations[language.Split('-')[0]] ?? translations["en"]);
                return Json(request.Query["key"].Where(k => texts[k] != null).Distinct().ToDictionary(k => k, k => (string)texts[k]));
            });

            app.MapGet("/rest/roam/languages", () => Xml(new XElement("Objects", data.Config["languages"].Select(l =>
                new XElement("Object", new XAttribute("uid", (string)l["uid"]), new XAttribute("name", (string)l["name"]), new XAttribute("value", (bool)l["default"] ? "default" : ""))))));

            app.MapGet("/rest/roam/profileData", (HttpContext context) =>
            {
                var profile = new Dictionary<string, JToken>(Current(context).Profile)
                {
                    ["username"] = Current(context).Username,
                    ["languageUid"] = (string)data.Config["languages"].First(l => (bool)l["default"])["uid"],
                    ["lastDownloadTime"] = DateTime.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture),
                    ["myTasksPresent"] = data.MyTasks.Any() ? "true" : "false"
                };
                return Json(profile);
            });

            app.MapGet("/rest/roam/MBPDList", (HttpRequest request) => Xml(new XElement("Objects", data.Forms.Values
                .Where(f => Flag(request, "includeSubforms") || !f.IsSubform)
                .Select(f => new XElement("Object", new XAttribute("uid", f.Id), new XAttribute("formHash", f.Hash),
                    new XAttribute("isSubform", f.IsSubform ? "true" : "false"), new XAttribute("allowAddNew", f.AllowAddNew))))));

            app.MapGet("/rest/roam/MBPDDefinitions", (string bpdid) =>
                data.Forms.TryGetValue(bpdid ?? "", out var form) ? Results.Content(form.Xml, "application/xml") : Results.NotFound());

            app.MapGet("/rest/roam/MBPDDefinitions/security", () => Json(data.Security));

            app.MapGet("/rest/roam/filterConditions", (HttpRequest request) =>
                Json(request.Query["filterId"].Where(id => data.Filters.ContainsKey(id ?? "")).Distinct().ToDictionary(id => id, id => data.Filters[id].Condition)));

            app.MapPost("/rest/roam/simpleLookups", async (HttpRequest request) =>
            {
                var requests = JsonConvert.DeserializeObject<LookupRequestDto[]>(await Body(request));
                return Json(requests.Where(r => data.Lookups.ContainsKey(r.LookupIdentifier ?? "")).Select(r => new LookupResponseDto
                {
                    LookupIdentifier = r.LookupIdentifier,
                    Values = data.Lookups[r.LookupIdentifier].Where(v => !(r.Exclusion ?? "").Split(',').Contains(v.Name)).ToArray()
                }));
            });

            IResult ComponentData(HttpContext context, string lastDownloadTime, Dictionary<string, string> hashes, bool asText)
            {
                var request = context.Request;
                var since = lastDownloadTime == null ? (DateTime?)null : DateTime.ParseExact(lastDownloadTime, TimeFormat, CultureInfo.InvariantCulture);
                var result = Records.ComponentData(data, Current(context), request.Query["listViewBpdId"], Flag(request, "unfiltered"), request.Query["filterId"].ToArray(), since, hashes);
                return result == null ? Results.NotFound() : asText ? Results.Text(JsonConvert.SerializeObject(result)) : Json(result);
            }
            app.MapGet("/rest/roam/componentData", (HttpContext context) => ComponentData(context, null, null, false));
            app.MapGet("/rest/roam/cachedComponentData", (HttpContext context) => ComponentData(context, null, null, true));
            app.MapPost("/rest/roam/componentData", async (HttpContext context, string lastDownloadTime) =>
                ComponentData(context, lastDownloadTime, JsonConvert.DeserializeObject<Dictionary<string, string>>(await Body(context.Request)), false));

            MapTemplates(app, data);

            app.MapPost("/rest/roam/saveForm", async (HttpRequest request, string bpdId) =>
            {
                var record = Records.Save(data, bpdId, JObject.Parse(await Body(request)));
                return Json(Records.ToDto(data, record));
            });

            app.MapPost("/rest/roam/form/validation/{bpdId}", async (HttpRequest request, string bpdId) =>
                Json(Records.Validate(data, JObject.Parse(await Body(request)))));

            app.MapGet("/rest/roam/form/{formId}", (string formId, string objInstanceId) =>
                data.Records.TryGetValue(objInstanceId ?? "", out var record) && record.FormId == formId && record.Deleted == null
                    ? Json(Records.ToDto(data, record))
                    : Results.NotFound());

            app.MapGet("/rest/roam/file/{imageId}", (string imageId) =>
                data.Files.TryGetValue(imageId, out var file)
                    ? Json(new { imageData = file.Data, fileName = file.FileName })
                    : Results.NotFound());

            app.MapGet("/rest/roam/list/{componentListId}", (HttpRequest request, string componentListId) =>
            {
                var form = data.FormOfList(componentListId);
                if (form == null)
                {
                    return Results.NotFound();
                }
                int.TryParse(request.Query["offset"], out var offset);
                var limit = int.TryParse(request.Query["limit"], out var l) ? l : int.MaxValue;
                var criteria = request.Query.Where(q => q.Key != "offset" && q.Key != "limit")
                    .SelectMany(q => q.Value.Select(v => (Attribute: q.Key, Value: v ?? ""))).ToArray();
                var found = data.LiveRecords(form.Id).Where(r => criteria.All(c => Search.Matches(r.Values.GetValueOrDefault(c.Attribute), c.Value)));
                return Json(RoamData.Summary(found, form.ListAttributes, offset, limit));
            });

            app.MapGet("/rest/roam/mytasks", (HttpContext context) => Json(data.MyTasks.Select(task => new MyTaskDto
            {
                FormId = task.FormId,
                ListViewName = task.ListViewName,
                ListViewAttributes = task.ListViewAttributes,
                Records = RoamData.Summary(data.LiveRecords(task.FormId).Where(r => data.Matches(r, task.Where, Current(context))), task.ListViewAttributes)
            })));

            app.MapGet("/rest/roam/locationaware", (HttpContext context, double latitude, double longitude) => Json(data.LocationAware.Select(list =>
            {
                var near = data.LiveRecords(list.FormId)
                    .Where(r => data.Matches(r, list.Where, Current(context)))
                    .Select(r => (Record: r, Lat: RoamData.Coordinate(r, list.LatitudeAttribute), Lon: RoamData.Coordinate(r, list.LongitudeAttribute)))
                    .Where(r => r.Lat != null && r.Lon != null)
                    .Select(r => (r.Record, Distance: RoamData.DistanceKm(latitude, longitude, r.Lat.Value, r.Lon.Value)))
                    .Where(r => r.Distance <= list.RadiusKm)
                    .OrderBy(r => r.Distance)
                    .Select(r => r.Record);
                return new LocationAwareDto
                {
                    FormId = list.FormId,
                    ListViewName = list.ListViewName,
                    ListViewAttributes = list.ListViewAttributes,
                    LatitudeAttribute = list.LatitudeAttribute,
                    LongitudeAttribute = list.LongitudeAttribute,
                    Records = RoamData.Summary(near, list.ListViewAttributes.Append(list.LatitudeAttribute).Append(list.LongitudeAttribute))
                };
            })));

            app.MapPost("/rest/roam/device/registration", async (HttpRequest request) =>
            {
                var registration = JsonConvert.DeserializeObject<DeviceRegistrationDto>(await Body(request));
                data.Devices[registration.InstallationId] = registration;
                return Results.Text(registration.InstallationId);
            });

            app.MapPost("/rest/roam/device/unregister", async (HttpRequest request) =>
            {
                var registration = JsonConvert.DeserializeObject<DeviceRegistrationDeleteDto>(await Body(request));
                return data.Devices.TryRemove(registration.InstallationId ?? "", out _) ? Results.Text(registration.InstallationId) : Results.NotFound();
            });

            IEnumerable<NotificationDto> NotificationsOf(HttpContext context) =>
                data.Notifications.Where(n => n.User == null || n.User.Equals(Current(context).Username, StringComparison.OrdinalIgnoreCase)).Select(n => n.Dto);

            app.MapGet("/rest/roam/systemNotification/list", (HttpContext context, int offset, int limit) =>
            {
                var all = NotificationsOf(context).OrderByDescending(n => n.Date).ToList();
                return Json(new NotificationResultsDto
                {
                    UnreadCount = all.Count(n => !n.IsRead),
                    TotalNotifications = all.Count,
                    Notifications = all.Skip(offset).Take(limit).ToArray()
                });
            });

            app.MapGet("/rest/roam/systemNotification", (HttpContext context, string notificationId) =>
                NotificationsOf(context).FirstOrDefault(n => n.NotificationId == notificationId) is { } notification ? Json(notification) : Results.NotFound());

            app.MapPost("/rest/roam/systemNotification/read", (HttpContext context, string notificationId) =>
            {
                var notification = NotificationsOf(context).FirstOrDefault(n => n.NotificationId == notificationId);
                if (notification == null)
                {
                    return Results.NotFound();
                }
                notification.IsRead = true;
                return Results.Text(notificationId);
            });
        }

        /// <summary>
        /// Questionnaire and walkthrough templates: all of them, those whose hash differs from the
        /// app's, or those changed (or deleted) after a time.
        /// </summary>
        private static void MapTemplates(WebApplication app, RoamData data)
        {
            Dictionary<string, TemplateDto> Updates(Dictionary<string, TemplateEntry> templates, HttpRequest request, bool withFiles)
            {
                var modifiedFrom = Time(request.Query["getModificationsFrom"]);
                var deletedFrom = Time(request.Query["getDeletionsFrom"]);
                return templates.Where(t => t.Value.IsDeleted
                        ? Flag(request, "getAllDeletions") || t.Value.LastModified > deletedFrom
                        : Flag(request, "getAllModifications") || t.Value.LastModified > modifiedFrom)
                    .ToDictionary(t => t.Key, t => t.Value.ToDto(withFiles));
            }

            app.MapGet("/rest/roam/QuestionnaireTemplates", () => Json(data.QuestionnaireTemplates.ToDictionary(t => t.Key, t => t.Value.ToDto(false))));

            app.MapPost("/rest/roam/QuestionnaireTemplates", async (HttpRequest request) =>
            {
                var hashes = JsonConvert.DeserializeObject<Dictionary<string, string>>(await Body(request)) ?? new Dictionary<string, string>();
                var changed = data.QuestionnaireTemplates.Where(t => t.Value.IsDeleted || hashes.GetValueOrDefault(t.Key) != t.Value.Hash)
                    .ToDictionary(t => t.Key, t => t.Value.ToDto(false));
                foreach (var unknown in hashes.Keys.Where(id => !data.QuestionnaireTemplates.ContainsKey(id)))
                {
                    changed[unknown] = new TemplateDto { Name = unknown, Template = "{}", IsDeleted = true, LastModified = DateTime.UtcNow };
                }
                return Json(changed);
            });

            app.MapGet("/rest/roam/QuestionnaireTemplateUpdates", (HttpRequest request) => Json(Updates(data.QuestionnaireTemplates, request, false)));

            app.MapGet("/rest/roam/WalkthroughTemplateUpdates", (HttpRequest request) => Json(Updates(data.WalkthroughTemplates, request, true)));
        }
    }
}
