// Part of the Roam server stand-in: the data it serves (read from its data folder) and the records,
// files, read marks and device registrations it keeps while it runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Roam.RestApi.DataTransferObjects;

namespace RoamServer
{
    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Locked { get; set; }
        public bool PasswordExpired { get; set; }
        public Dictionary<string, JToken> Profile { get; set; } = new Dictionary<string, JToken>();
    }

    public class StoredRecord
    {
        public string Id { get; set; }
        public string FormId { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime? Deleted { get; set; }
        public Dictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();
    }

    public class StoredFile
    {
        public string FileName { get; set; }
        public string Data { get; set; }
    }

    public class TemplateEntry
    {
        public string Name { get; set; }
        public JObject Template { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsDeleted { get; set; }
        public DateTime LastModified { get; set; }
        public List<FileUpdateDto> Files { get; set; } = new List<FileUpdateDto>();

        public string Hash => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Template.ToString(Formatting.None) + IsEnabled)));

        public TemplateDto ToDto(bool withFiles) => new TemplateDto
        {
            Name = Name,
            Template = Template.ToString(Formatting.None),
            TemplateHash = Hash,
            IsDeleted = IsDeleted,
            IsEnabled = IsEnabled,
            LastModified = LastModified,
            FileUpdates = withFiles && !IsDeleted ? Files : null,
            FileUids = withFiles && !IsDeleted ? Files.Select(f => f.UniqueId).ToArray() : null
        };
    }

    public class Filter
    {
        public string Condition { get; set; }
        public Dictionary<string, string> Where { get; set; } = new Dictionary<string, string>();
    }

    public class TaskList
    {
        public string FormId { get; set; }
        public string ListViewName { get; set; }
        public string[] ListViewAttributes { get; set; }
        public Dictionary<string, string> Where { get; set; } = new Dictionary<string, string>();
        public string LatitudeAttribute { get; set; }
        public string LongitudeAttribute { get; set; }
        public double RadiusKm { get; set; }
    }

    public class Notification
    {
        public string User { get; set; }
        public NotificationDto Dto { get; set; }
    }

    /// <summary>
    /// Everything the server answers from. Files in the folder: config.json, users.json,
    /// forms/*.xml, security.json, filters.json, lookups.json, records.json, templates.json,
    /// tasks.json, notifications.json and the logo named in config.json.
    /// </summary>
    public class RoamData
    {
        private readonly string _folder;

        public JObject Config { get; }
        public List<User> Users { get; }
        public Dictionary<string, FormDef> Forms { get; }
        public Dictionary<string, FormDefinitionSecurityDto> Security { get; }
        public Dictionary<string, Filter> Filters { get; }
        public Dictionary<string, List<LookupValuesDto>> Lookups { get; }
        public Dictionary<string, TemplateEntry> QuestionnaireTemplates { get; }
        public Dictionary<string, TemplateEntry> WalkthroughTemplates { get; }
        public List<TaskList> MyTasks { get; }
        public List<TaskList> LocationAware { get; }
        public List<Notification> Notifications { get; }
        public ConcurrentDictionary<string, StoredRecord> Records { get; } = new ConcurrentDictionary<string, StoredRecord>();
        public ConcurrentDictionary<string, StoredFile> Files { get; } = new ConcurrentDictionary<string, StoredFile>();
        public ConcurrentDictionary<string, DeviceRegistrationDto> Devices { get; } = new ConcurrentDictionary<string, DeviceRegistrationDto>();
        public object Lock { get; } = new object();

        public RoamData(string folder)
        {
            _folder = folder;
            Config = JObject.Parse(File.ReadAllText(Path.Combine(folder, "config.json")));
            Users = Read<List<User>>("users.json");
            Forms = Directory.GetFiles(Path.Combine(folder, "forms"), "*.xml").Select(FormDef.Load).ToDictionary(f => f.Id);
            Security = Read<Dictionary<string, FormDefinitionSecurityDto>>("security.json");
            Filters = Read<Dictionary<string, Filter>>("filters.json");
            Lookups = Read<Dictionary<string, List<LookupValuesDto>>>("lookups.json");
            var templates = Read<Dictionary<string, Dictionary<string, TemplateEntry>>>("templates.json");
            QuestionnaireTemplates = templates["questionnaire"];
            WalkthroughTemplates = templates["walkthrough"];
            var tasks = Read<Dictionary<string, List<TaskList>>>("tasks.json");
            MyTasks = tasks["myTasks"];
            LocationAware = tasks["locationAware"];
            Notifications = Read<List<Notification>>("notifications.json");
            foreach (var record in Read<List<StoredRecord>>("records.json"))
            {
                Records[record.Id] = record;
            }
        }

        private T Read<T>(string name) => JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(_folder, name)));

        public string Logo
        {
            get
            {
                var file = (string)Config["customLogo"];
                return string.IsNullOrEmpty(file) ? "" : Convert.ToBase64String(File.ReadAllBytes(Path.Combine(_folder, file)));
            }
        }

        public static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();

        public FormDef FormOfList(string listId) => Forms.Values.FirstOrDefault(f => f.ListId == listId);

        public IEnumerable<StoredRecord> LiveRecords(string formId) =>
            Records.Values.Where(r => r.FormId == formId && r.Deleted == null).OrderByDescending(r => r.LastModified);

        /// <summary>
        /// The text a value is searched and shown by: a date or component its display value, a
        /// lookup or matrix its label, several values joined with commas.
        /// </summary>
        public static string Display(JToken value) => value?.Type switch
        {
            null or JTokenType.Null => null,
            JTokenType.Object => (string)(value["displayValue"] ?? value["label"] ?? value["fileName"] ?? value["UniqueId"]),
            JTokenType.Array => string.Join(", ", value.Select(Display)),
            _ => value.ToString()
        };

        /// <summary>
        /// The raw value a record is matched by: a lookup's enum value, a component's record id, a
        /// date's yyyy-MM-dd text.
        /// </summary>
        public static IEnumerable<string> Raw(JToken value) => value?.Type switch
        {
            null or JTokenType.Null => Enumerable.Empty<string>(),
            JTokenType.Object => new[] { (string)(value["enumValue"] ?? value["UniqueId"] ?? value["displayValue"]) },
            JTokenType.Array => value.SelectMany(Raw),
            _ => new[] { value.ToString() }
        };

        public static string Expand(string value, User user) => value == "@user" ? user.Username : value;

        public bool Matches(StoredRecord record, Dictionary<string, string> where, User user) =>
            where.All(w => Raw(record.Values.GetValueOrDefault(w.Key)).Contains(Expand(w.Value, user)));

        /// <summary>
        /// One list item: the record id, its last change and the given attributes' values.
        /// </summary>
        public static JObject Item(StoredRecord record, IEnumerable<string> attributes)
        {
            var item = new JObject
            {
                ["id"] = record.Id,
                ["bms_LastModified"] = record.LastModified.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
            };
            foreach (var attribute in attributes.Where(a => !string.IsNullOrEmpty(a)).Distinct())
            {
                item[attribute] = record.Values.GetValueOrDefault(attribute)?.DeepClone();
            }
            return item;
        }

        public static RecordsSummaryDto Summary(IEnumerable<StoredRecord> records, IEnumerable<string> attributes, int offset = 0, int limit = int.MaxValue)
        {
            var all = records.ToList();
            return new RecordsSummaryDto
            {
                Total = all.Count,
                Items = all.Skip(offset).Take(limit).Select(r => Item(r, attributes)).ToArray()
            };
        }

        public static double? Coordinate(StoredRecord record, string attribute) =>
            double.TryParse(Display(record.Values.GetValueOrDefault(attribute ?? "")), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

        public static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
