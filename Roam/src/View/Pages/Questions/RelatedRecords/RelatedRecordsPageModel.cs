/*
 * Drives a modal list of subform records that belong to a question's parent record. Initialise
 * must be called with the question before the page appears: it captures the record, subform and
 * link field, sets the title and builds the navigation buttons. OnAppearing reloads Records every
 * time the page shows, so returning from an opened FormPage refreshes the list. When the question
 * is editable, new records can be created, each marked with this question's info, and all listed
 * changes can be discarded after a confirmation.
 */
namespace Roam.View.Pages.Questions.RelatedRecords
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Data.Model;
    using Data.Model.Templates;
    using Font;
    using Infrastructure;
    using Resources;
    using Services;
    using Utils;
    using View.Pages.Fields;
    using Xamarin.Forms;
    using Xamarin.Forms.Extended;

    [Page(typeof(RelatedRecordsPage<AlvovexQuestionnaireTemplate>))]
    public class RelatedRecordsPageModel<TDataModel> : BaseNavigationModel
        where TDataModel : TemplateBasedDataModel, new()
    {
        private readonly ICommand _closeCommand;
        private readonly ICommand _clearCommand;
        private readonly INavigationService _navigationService;

        private AlvovexForm _subform;
        private AlvovexFormField _linkField;
        private BaseQuestionModel<TDataModel> _question;
        private AlvovexRecord _record;

        private IEnumerable<AlvovexRecord> _records;
        public IEnumerable<AlvovexRecord> Records
        {
            get => _records;
            set {
            
                // Uses plain Equals, so a new sequence object always replaces the old one even
                // when it holds the same records.
                if (Equals(Records, value))
                {
                    return;
                }

                _records = value;
                // DisplayFooter is derived from Records and must be raised with it.
                OnPropertyChanged(nameof(DisplayFooter));
                OnPropertyChanged();
            }
        }

        public AlvovexRecord SelectedRecord
        {
            get {
            
                // Always returns null, so after a selection the list reads null back and the same
                // record can be chosen again.
                return null;
            }

            set
            {          
                if (Equals(SelectedRecord, value))
                {
                    return;
                }

                RecordSelected(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when Records is null or empty: a null Records gives !null, which is null, so the
        /// result falls back to true.
        /// </summary>
        public bool DisplayFooter => !Records?.Any() ?? true;

        public RelatedRecordsPageModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Each DebouncedCommand action receives a TaskCompletionSource and completes it once
            // its work is done.
            _closeCommand = new DebouncedCommand(async tcs =>
            {
                await _navigationService.PopModalAsync();
                tcs.SetResult(true);
            });

            _clearCommand = new DebouncedCommand(ClearRecords);
        }

        public void Initialise(BaseQuestionModel<TDataModel> question)
        {
            _question = question;
            // Requires the question to have a RecordValue; its record becomes the parent for
            // subform queries and new records.
            _record = _question.RecordValue.Record;
            _subform = question.RelatedSubform;
            _linkField = question.RelatedSubformLinkField;
            SetupNavigationButtons();
            // With no subform, the title is null.
            PageTitle = _subform?.Name;

        }

        private void SetupNavigationButtons()
        {
            // Editable questions get a clear button in place of back, plus add and close buttons;
            // read-only questions get only a back button that closes.
            if (_question.IsEditable)
            {
                BackButton = new ActionButton
                {
                    Icon = "\uE912",
                    Command = _clearCommand,
                };

                ActionButtons = new[]
                {
                   new ActionButton
                   {
                       Icon = "\uE927",
                       IconSize = 32,
                       Command = new DebouncedCommand(CreateNewRecord),
                   },
                   new ActionButton
                   {
                       Icon = "\uE925",
                       IconSize = 32,
                       Command = _closeCommand,
                   },
                };
            }
            else
            {
                BackButton = new ActionButton
                {
                    Icon = "\uE900",
                    Command = _closeCommand,
                };
            }
        }

        private async void ClearRecords(TaskCompletionSource<bool> tcs)
        {
            // Nothing is changed unless the user confirms.
            var confirm = await _navigationService.DisplayAlert(AppResources.Clear, AppResources.DiscardChangesQuestion, AppResources.Yes, AppResources.No);

            if (confirm)
            {
                foreach (var record in Records)
                {
                    // Online records are restored rather than deleted, while records saved only
                    // locally are removed.
                    if (record.IsOnlineRecord)
                    {
                        App.DB.RestoreOnlineRecord(record);
                    }
                    else
                    {
                        App.DB.DeleteSavedRecord(record);
                    }
                }

                // Marks the parent's subform value as changed after the discard.
                App.DB.SetSubformRecordValueDirtyFlag(_record, _subform, true);
                await _navigationService.PopModalAsync();
            }

            // Completed whether or not the user confirmed.
            tcs.SetResult(true);
        }

        private async void RecordSelected(AlvovexRecord record)
        {
            // Ignores the null that the selection binding pushes back after each pick.
            if (record == null)
            {
                return;
            }

            await _navigationService.PushModalAsync<FormPage>(new FormPage(_subform, record), false);
        }

        private async void CreateNewRecord(TaskCompletionSource<bool> tcs)
        {
            var record = _subform.NewSubformRecord(_record);

            // Only questions with a link field store a link value on the new record.
            if (_linkField != null)
            {
                var recordValue = App.DB.GetRecordValue(record, _linkField);
                // Stores the question's info as indented JSON, so the record can later be found
                // again by GetQuestionRelatedRecords.
                recordValue.Value = _question.QuestionInfo.ToString(Newtonsoft.Json.Formatting.Indented);
                App.DB.Update(recordValue);
            }

            // Marks the parent's subform value as changed before the new record is opened for
            // editing.
            App.DB.SetSubformRecordValueDirtyFlag(_record, _subform, true);
            await _navigationService.PushModalAsync<FormPage>(new FormPage(_subform, record), false);
            tcs.SetResult(true);
        }

        private IEnumerable<AlvovexRecord> GetSubformRecords()
        {
            if (_subform == null)
            {
                return Enumerable.Empty<AlvovexRecord>();
            }

            // An in-memory parent record holds its subform records in its own record values, so
            // they are collected here instead of being queried.
            if (_record is TransientRecord record)
            {
                var records = record.RecordValues
                    .Where(r => r.Field.IsSubform() && r.Field.Reference == _subform.UniqueId)
                    .SelectMany(r => r.SubformRecords)
                    .OfType<TransientQuestionnaireRecord>();

                // If this is a related record question, filter to show only records related to this question
                if (_linkField != null)
                {
                    // Keeps a record only if its first link for this link field points at this
                    // question's section and question index; records without such a link are
                    // dropped.
                    records = records.Where(r => r.QuestionnaireLinks
                        .FirstOrDefault(ql => ql.RelatedFieldId == _linkField.UniqueId) is var info
                        && info != null
                        && info.SectionIndex == _question.Section.SectionIndex
                        && info.QuestionIndex == _question.QuestionIndex);
                }

                // Materialised once, so the list and DisplayFooter do not re-run the filter each
                // time they enumerate.
                return records.ToArray();
            }

            if (_linkField != null)
            {
                // Saved parent records are looked up by link field and question info; without a
                // link field, every subform record of the parent is listed.
                return _subform.GetQuestionRelatedRecords(_record, _linkField, _question.QuestionInfo);
            }

            return _subform.GetSubformRecords(_record);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();                      
            // Reloads on every appearance so records created, edited or discarded in pushed pages
            // show up.
            Records = GetSubformRecords();
        }      
    }      
}
