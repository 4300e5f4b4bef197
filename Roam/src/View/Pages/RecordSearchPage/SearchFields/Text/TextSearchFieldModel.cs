/*
 * Holds the free text for a search field and turns it into a single "contains" criterion, with
 * blank text giving a null value.
 */
using System;
using System.Collections.Generic;
using Roam.Data.Model;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Text
{
    public class TextSearchFieldModel : BaseSearchFieldModel
    {
        public override Type ViewType => typeof(TextSearchFieldView);

        protected override void ClearValue() => TextValue = null;

        private string _textValue;

        public string TextValue
        {
            get => _textValue;
            set
            {
                // Ordinal comparison stops repeated notices when the bound view writes back the
                // same string.
                if (string.Equals(_textValue, value, StringComparison.Ordinal))
                    return;

                // remove any new line characters
                if (value?.Contains(Environment.NewLine) == true)
                    value = value.Replace(Environment.NewLine, " ").TrimEnd();

                // Only input containing a newline is trimmed: "abc" plus a newline becomes "abc "
                // and then "abc".
                _textValue = value;

                // CriteriaList is computed from the field, so it is announced along with
                // TextValue.
                OnPropertyChanged(nameof(CriteriaList));
                OnPropertyChanged(nameof(TextValue));
            }
        }

        /// <summary>
        /// Whitespace-only text gives a null value, but the operator is still "contains".
        /// </summary>
        public override IList<BaseSearchCriteriaModel> CriteriaList =>
            new List<BaseSearchCriteriaModel>()
            {
                new BaseSearchCriteriaModel(!string.IsNullOrWhiteSpace(_textValue) ? _textValue : null,
                    "contains")
            };

        public TextSearchFieldModel(AlvovexFormField formField) : base(formField, null, 22)
        {
        }
    }
}
