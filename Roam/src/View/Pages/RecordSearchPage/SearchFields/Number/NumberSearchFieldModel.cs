/*
 * Holds the text typed into a numeric search field, keeps it only if it parses as the field's
 * number type, and turns it into one criterion with no operator.
 */
using System;
using System.Collections.Generic;
using Roam.Data.Model;
using Roam.Utils;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Number
{
    public class NumberSearchFieldModel : BaseSearchFieldModel
    {
        public override Type ViewType => typeof(NumberSearchFieldView);

        protected override void ClearValue() => NumberValue = null;

        private string _numberValue;

        public string NumberValue
        {
            get => _numberValue;
            set
            {
                // Blank or whitespace input clears the value to null and skips the parse check.
                if (value.IsNullOrWhiteSpace())
                {
                    _numberValue = null;
                    OnPropertyChanged(nameof(NumberValue));
                    return;
                }

                // Integer fields need int parsing, so "2.5" is rejected there; every other type
                // routed here, latitude included, parses as double.
                var valid = FormField.Type == (int) RoamFormFieldType.Integer
                    ? int.TryParse(value, out _)
                    : double.TryParse(value, out _);

                // On invalid input the old value stays but the change notice still fires, so the
                // two-way bound view reads back the last valid number.
                if (valid)
                    _numberValue = value;

                OnPropertyChanged(nameof(NumberValue));
            }
        }

        public NumberSearchFieldModel(AlvovexFormField formField) : base(formField, null, 22)
        {
        }

        /// <summary>
        /// A new list is built on each read; its value is null when nothing valid has been entered.
        /// </summary>
        public override IList<BaseSearchCriteriaModel> CriteriaList =>
            new List<BaseSearchCriteriaModel>()
            {
                new BaseSearchCriteriaModel(_numberValue, null)
            };
    }
}
