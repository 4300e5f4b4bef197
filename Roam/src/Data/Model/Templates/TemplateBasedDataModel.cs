/*
 * Base for SQLite-stored template records: LoadFromDto builds one from a template DTO, pulling the
 * keyword out of the template JSON, and RefreshSelection makes bound views re-read UniqueId.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using PropertyChanged;
using Roam.RestApi.DataTransferObjects;
using SQLite;

namespace Roam.Data.Model.Templates
{
    public abstract class TemplateBasedDataModel : INotifyPropertyChanged
    {
        [PrimaryKey]
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string Keyword { get; set; }
        public string Template { get; set; }
        public string Hash { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Any assigned value is ignored; setting it only raises PropertyChanged for UniqueId so
        /// bindings refresh.
        /// </summary>
        public bool RefreshSelection
        {
            set
            {
                if (PropertyChanged!=null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(UniqueId)));
            }
        }

        /// <summary>
        /// dto.Template must parse as a JSON object, or JObject.Parse throws; a missing keyword
        /// leaves Keyword null.
        /// </summary>
        public static T LoadFromDto<T>(string uniqueId, TemplateDto dto) where T : TemplateBasedDataModel, new()
        {
            return new T
            {
                UniqueId = uniqueId,
                Keyword = (string)JObject.Parse(dto.Template)["keyword"],
                Name = dto.Name,
                Template = dto.Template,
                Hash = dto.TemplateHash
            };
        }
    }
}
