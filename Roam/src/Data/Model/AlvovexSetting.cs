/*
 * Keeps one setting as a string value in an SQLite table keyed by an integer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Roam.RestApi.DataTransferObjects;
using SQLite;

namespace Roam.Data.Model
{
    public class AlvovexSetting
    {
        [PrimaryKey]
        public int Key { get; set; }
        public string Value { get; set; }
    }
}
