/*
 * Holds one record field's choice of template: the candidate templates that App.DB matches to the
 * field and record, and the one selected. The selection is written back as its UniqueId and shown
 * by its Name. When built, a stored value picks the template whose UniqueId equals it. With no
 * stored value, a single candidate is picked automatically unless the value is a
 * TransientRecordValue. OnShow reloads the candidates and then swaps the selection for the
 * reloaded object with the same UniqueId.
 */
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.ValueConverters;
using System.Collections.Generic;
using System.Linq;

namespace Roam.View.Pages.Fields.TemplateBasedTemplate
{
    public abstract class TemplateBasedTemplateFieldModel<T> : BaseFieldModel, ISelectableListPage
        where T : TemplateBasedDataModel, new()
    {
        private T _selectedTemplate;
        private IList<T> _templates;

        public T SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                // Setting the same template again returns early, so no change notification is
                // raised.
                if (Equals(_selectedTemplate, value)) return;
                _selectedTemplate = value;
                OnPropertyChanged();
            }
        }

        public IList<T> Templates
        {
            get => _templates;
            protected set
            {
                if (Equals(Templates, value)) return;
                _templates = value;
                OnPropertyChanged();
            }
        }

        public TemplateBasedTemplateFieldModel(AlvovexRecordValue value) : base(value)
        {
            // Candidates are loaded first because the selection below is looked up in this list.
            Templates = App.DB.GetMatchingTemplateBasedTemplates<T>(RecordValue.Field, RecordValue.Record);

            if (value.Value != null)
            {
                // If no candidate has the stored UniqueId, the selection stays null.
                SelectedTemplate = Templates.FirstOrDefault(t => t.UniqueId == value.Value);
            }
            else
            {
                //Automatically populate value if there is only 1 instance of the template
                if (Templates.Count == 1 && !(value is TransientRecordValue))
                {
                    SelectedTemplate = Templates.First();
                }
            }
        }

        public override string GetDisplayValue()
        {
            // With nothing selected, both the display value and the database value are null.
            return SelectedTemplate?.Name;
        }

        public override string GetDatabaseValue()
        {
            return SelectedTemplate?.UniqueId;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        public bool IsValueSelected(object value)
        {
            // The list row passes a UniqueId, so the comparison is by id rather than by object
            // identity.
            return SelectedTemplate != null && SelectedTemplate.UniqueId.Equals((string)value);
        }

        public override void SetModelValueToEmpty()
        {
            SelectedTemplate = default(T);
        }

        public override void OnShow()
        {
            Templates = App.DB.GetMatchingTemplateBasedTemplates<T>(RecordValue.Field, RecordValue.Record);
            RefreshSelectedTemplate();
        }

        private void RefreshSelectedTemplate()
        {
            if (SelectedTemplate == null)
                return;

            // If the selected template is not in the reloaded list, the old object stays selected.
            var refreshedSelectedTemplate = Templates.FirstOrDefault(t => t.UniqueId == SelectedTemplate.UniqueId);
            if (refreshedSelectedTemplate != null)
                SelectedTemplate = refreshedSelectedTemplate;
        }
    }
}
