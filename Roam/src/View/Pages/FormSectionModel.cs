using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using Roam.View.Pages.Fields;

namespace Roam.View.Pages
{
    /// <summary>
    /// One section of the form page: its field models, whether its visibility condition holds and
    /// whether its visible fields are valid.
    /// </summary>
    public class FormSectionModel : BaseModel
    {
        public AlvovexFormSection Section { get; }

        public string Name => Section.Name;

        public IList<BaseFieldModel> Fields { get; }

        public bool IsVisible { get; set; }

        public ValidationState ValidationState { get; set; }

        public FormSectionModel(AlvovexFormSection section, IList<BaseFieldModel> fields)
        {
            Section = section;
            Fields = fields;
        }

        /// <summary>
        /// Valid when every given field is; the state stays None until validation first runs.
        /// </summary>
        public void UpdateValidationState(IEnumerable<BaseFieldModel> visibleFields)
        {
            ValidationState = visibleFields.All(f => f.IsValid) ? ValidationState.Valid : ValidationState.Invalid;
        }
    }
}
