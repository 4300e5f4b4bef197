/*
 * Holds an optional time of day for a search field and turns it into one criterion in 24-hour
 * HH:mm form, or into no list at all while unset.
 */
using System;
using System.Collections.Generic;
using Roam.Data.Model;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Time
{
    public class TimeSearchFieldModel : BaseSearchFieldModel
    {
        public override Type ViewType => typeof(TimeSearchFieldView);

        protected override void ClearValue() => TimeValue = null;

        /// <summary>
        /// Passes a glyph string as the icon and 26 as its size.
        /// </summary>
        public TimeSearchFieldModel(AlvovexFormField formField) : base(formField, "\uE90F", 26)
        { }

        private TimeSpan? _timeValue;
        public TimeSpan? TimeValue
        {
            get => _timeValue;
            set
            {
                if (Equals(TimeValue, value)) 
                    return;
                
                _timeValue = value;

                OnPropertyChanged(nameof(CriteriaList));
                OnPropertyChanged(nameof(TimeValue));
            }
        }

        public override IList<BaseSearchCriteriaModel> CriteriaList
        {
            get
            {
                // Unlike the text and number models, an unset time gives a null list rather than a
                // list holding a null value.
                if (TimeValue == null) 
                    return null;

                // Adding the span to today's midnight lets DateTime format it; 14:05:30 becomes
                // "14:05", with seconds dropped.
                return new List<BaseSearchCriteriaModel>
                {
                    // construct time
                    new BaseSearchCriteriaModel(DateTime.Today.Add(TimeValue.Value).ToString("HH:mm"))
                };
            }
        }
    }
}
