/*
 * Carries one field's validation outcome: the field, its messages and its display flags. Field
 * must be set before FieldName is read, and Messages before IsInvalid, which is true when any
 * message exists.
 */
using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields
{
    public class ValidationStateModel
    {
        public AlvovexFormField Field { get; set; }

        public string FieldName
        {
            get { return Field.Name; }
        }

        public IEnumerable<string> Messages { get; set; }

        public bool InvalidRequiredField { get; set; }

        public bool IsInvalid
        {
            get { return Messages.Any(); }
        }

        public bool HideError { get; set; }

        public Element FieldElement { get; set; }
    }
}
