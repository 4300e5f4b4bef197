/*
 * Holds a from/to date range for one record search field and turns it into search criteria. Each
 * date setter skips unchanged values, then notifies both CriteriaList and the date itself, so
 * anything watching CriteriaList sees each edit; the label setters notify only their own text.
 * ClearValue resets both dates through those setters, so the same notifications fire. The
 * constructor builds both labels from the field name and the From/To resource texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Roam.Data.Model;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Date
{
    public class DateSearchFieldModel : BaseSearchFieldModel
    {
        public override Type ViewType => typeof(DateSearchFieldView);

        protected override void ClearValue()
        {
            FromDateValue = null;
            ToDateValue = null;
        }

        DateTime? _fromDateValue;
        DateTime? _toDateValue;
        string _fromDateLabelText;
        string _toDateLabelText;

        public DateTime? FromDateValue
        {
            get => _fromDateValue;
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the dates, so
                // reassigning the same value raises no notifications.
                if (Nullable.Equals(FromDateValue, value)) return;
                _fromDateValue = value;
                OnPropertyChanged(nameof(CriteriaList));
                OnPropertyChanged(nameof(FromDateValue));
            }
        }

        public DateTime? ToDateValue
        {
            get => _toDateValue;
            set
            {
                if (Nullable.Equals(ToDateValue, value)) return;
                _toDateValue = value;
                OnPropertyChanged(nameof(CriteriaList));
                OnPropertyChanged(nameof(ToDateValue));
            }
        }

        public string FromDateLabelText
        {
            get => _fromDateLabelText;
            set
            {
                if (string.Equals(_fromDateLabelText, value,
                        StringComparison.Ordinal)) return;
                _fromDateLabelText = value;
                OnPropertyChanged(nameof(FromDateLabelText));
            }
        }

        public string ToDateLabelText
        {
            get => _toDateLabelText;
            set
            {
                if (string.Equals(_toDateLabelText, value,
                        StringComparison.Ordinal)) return;
                _toDateLabelText = value;
                OnPropertyChanged(nameof(ToDateLabelText));
            }
        }

        public DateSearchFieldModel(AlvovexFormField formField) :
            base(formField, "\uE90E", 22)
        {
            // For a field named Visit this yields labels like "Visit (From)", with the bracketed
            // word taken from the resources.
            FromDateLabelText = formField.Name + " (" + AppResources.From + ")";
            ToDateLabelText = formField.Name + " (" + AppResources.To + ")";
        }

        public override IList<BaseSearchCriteriaModel> CriteriaList
        {
            get
            {
                // With neither date set the result is null, not an empty list.
                if (!FromDateValue.HasValue && !ToDateValue.HasValue)
                    return null;

                var result = new List<BaseSearchCriteriaModel>();

                if (FromDateValue.HasValue)
                    result.Add(new BaseSearchCriteriaModel(FromDateValue?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "gte"));

                if (ToDateValue.HasValue)
                    result.Add(new BaseSearchCriteriaModel(ToDateValue?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "lte"));

                return result;
            }
        }
    }
}
