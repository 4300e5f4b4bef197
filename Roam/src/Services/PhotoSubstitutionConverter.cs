/*
 * Acts as a write-only Newtonsoft.Json converter for string values that swaps photo content for a
 * fixed placeholder string; RecordUploadService applies it to the copy of record JSON sent for
 * validation. A string whose JSON path contains .imageData is replaced outright. A string holding
 * a JSON object with a photosData array has each question's photos replaced one for one. Any other
 * string is written unchanged.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Roam.Services
{
    public class PhotoSubstitutionConverter : JsonConverter
    {
        private const string DummyPhotoData = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVQYV2NgAAIAAAUAAarVyFEAAAAASUVORK5CYII=";

        private const string ImageDataKey = ".imageData";
        private const string PhotosDataKey = "photosData";
        
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer.Path.Contains(ImageDataKey))
            {
                writer.WriteValue(DummyPhotoData);
            }
            else if (value is string jsonString && jsonString.StartsWith("{") && jsonString.Contains("\"photosData\":["))
            {
                var jObject = JObject.Parse(jsonString);

                var questions = jObject["sections"]?.SelectMany(s => s["questions"]) 
                                ?? Enumerable.Empty<JToken>();

                foreach (var question in questions)
                {
                    var photos = question[PhotosDataKey];

                    if (photos != null)
                    {
                        // Keeps the photo count: three entries become three copies of the
                        // placeholder.
                        var photoData = photos.Select(p => DummyPhotoData);
                        // Removes the old photosData property from the question before the
                        // placeholder array is assigned under the same key.
                        photos.Parent.Remove();
                        question[PhotosDataKey] = JArray.FromObject(photoData);
                    }
                }

                // The rewritten object is written back as one compact string value, so the
                // surrounding JSON still holds a string here, not a nested object.
                writer.WriteValue(jObject.ToString(Formatting.None));
            }
            else
            {
                JToken.FromObject(value).WriteTo(writer);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        /// <summary>
        /// Because CanRead is false, the serializer does not use this converter for reading.
        /// </summary>
        public override bool CanRead => false;
    }
}
