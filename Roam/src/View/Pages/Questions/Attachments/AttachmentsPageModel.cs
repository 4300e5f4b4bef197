/*
 * Manages the attachment list for one questionnaire question. Initialise stores the question
 * model, awaits media plugin setup, fills FileAttachments from the question's online ids and local
 * entries, then loads thumbnails. If the question is editable, it also adds camera and
 * photo-picker buttons, plus a file-picker button when a feature flag is on. New attachments are
 * written both to the question model and to the bound collection, and removals made from preview
 * or delete do the same through OnAttachmentRemoved, so the two stay in step. The commands and
 * helpers dereference _questionModel, so they depend on Initialise having run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Features;
using Roam.Font;
using Roam.Infrastructure;
using Roam.Services;
using Roam.Utils;
using Roam.View.Pages.Fields;

namespace Roam.View.Pages.Questions.Attachments
{
    [Page(typeof(AttachmentsPage<AlvovexQuestionnaireTemplate>))]
    public class AttachmentsPageModel<TDataModel> : BaseNavigationModel where TDataModel : TemplateBasedDataModel,
        new()
    {
        private readonly INavigationService _navigationService;
        private readonly IAttachmentsService _attachmentsService;
        /// <summary>
        /// Null until Initialise assigns it.
        /// </summary>
        private BaseQuestionModel<TDataModel> _questionModel;

        private ObservableCollection<FileAttachment> fileAttachments;
        public ICommand AttachmentSelectedCommand { get; }
        public ICommand DeleteAttachmentCommand { get; }

        public ObservableCollection<FileAttachment> FileAttachments
        {
            get => fileAttachments;
            set
            {
                // Replacing the collection changes both derived properties, so their change events
                // are raised together with the collection's own.
                if (Equals(FileAttachments, value)) return;

                fileAttachments = value;
                OnPropertyChanged(nameof(DisplayFooter));
                OnPropertyChanged(nameof(LocalFilesAttachedCount));
                OnPropertyChanged(nameof(FileAttachments));
            }
        }

        /// <summary>
        /// Is true only for a non-null, empty collection: null gives Any() as null,
        /// GetValueOrDefault(true) turns that into true, and negating gives false. An empty list
        /// gives !false = true, and one item gives false.
        /// </summary>
        public bool DisplayFooter => !(FileAttachments?.Any()).GetValueOrDefault(true);

        /// <summary>
        /// Counts only entries not yet online; the services receive this as a lambda, so they read
        /// the live count at call time rather than a copy. Example: two online and three local
        /// entries give 3; a null collection gives 0.
        /// </summary>
        public int LocalFilesAttachedCount => FileAttachments?.Count(p => !p.IsOnline) ?? 0;

        public AttachmentsPageModel(INavigationService navigationService, IAttachmentsService attachmentsService)
        {
            _navigationService = navigationService;
            _attachmentsService = attachmentsService;

            AttachmentSelectedCommand = new DebouncedCommand(AttachmentSelected);
            DeleteAttachmentCommand = new DebouncedCommand(async (item, tcs) => await DeleteAttachment(item, tcs));

            BackButton = new ActionButton
            {
                Icon = "\uE900",
                Command = new DebouncedCommand(async tcs =>
                {
                    await _navigationService.PopModalAsync();
                    tcs.SetResult(true);
                })
            };
        }

        private void SetupNavigationButtons()
        {
            // Read-only questions get no action buttons at all; viewing, preview and delete
            // commands still work.
            if (_questionModel.IsEditable)
            {
                // Camera availability is passed as the command's second argument, alongside
                // OnNewAttachment and the live local-file count.
                ICommand takePhoto = new DebouncedCommand(async tcs =>
                        await _attachmentsService.TakePhoto(tcs,
                            OnNewAttachment,
                            () => LocalFilesAttachedCount), 
                    () => CrossMedia.Current.IsCameraAvailable);

                ICommand pickPhoto = new DebouncedCommand(async tcs =>
                                       await _attachmentsService.PickPhotos(tcs,
                                           OnNewAttachment,
                                           () => LocalFilesAttachedCount, true),
                                   () => CrossMedia.Current.IsPickPhotoSupported);
                ActionButtons = new[]
                {
                    new ActionButton
                    {
                        FontFamily = FontAwesome.Light,
                        Icon = "\uF030",
                        IconSize = 24,
                        Command = takePhoto
                    },
                    new ActionButton
                    {
                        FontFamily = FontAwesome.Light,
                        Icon = "\uF302",
                        IconSize = 24,
                        Command = pickPhoto
                    }
                };

                // The file picker is appended after the two photo buttons only when the feature
                // flag is on; its second argument is always true, unlike the camera and gallery
                // checks.
                if (Feature.IsEnabled<AttachNonImageFilesQuestionnaire>())
                {
                    ICommand pickFiles = new DebouncedCommand(async tcs =>
                           await _attachmentsService.PickFiles(tcs,
                               OnNewAttachment,
                               () => LocalFilesAttachedCount, true),
                       () => true);
                    ActionButtons = ActionButtons.Concat(new[]
                    {
                        new ActionButton
                        {
                            FontFamily = FontAwesome.Light,
                            Icon = "\uF0C5",
                            IconSize = 24,
                            Command = pickFiles
                        }
                    });
                }
            }
        }

        private async void AttachmentSelected(object item, TaskCompletionSource<bool> tcs)
        {
            try
            {

                // Builds a preview prefix from the hash code of the questionnaire name, the
                // section number and the question number. Example: section 2, question 5 gives
                // "questionnaire-<hash>-2-5".
                var prefix = 
                    "questionnaire"
                    + $"-{_questionModel.Section.FieldModel.QuestionnaireName.GetHashCode()}"
                    + $"-{_questionModel.Section.Number}"
                    + $"-{_questionModel.QuestionNumber}";

                await _attachmentsService.PreviewAttachment(item,prefix,OnAttachmentRemoved);
            }
            finally
            {
                // The finally block completes tcs even if building the prefix or the preview
                // throws.
                tcs.SetResult(true);
            }
        }

        protected async Task DeleteAttachment(object item, TaskCompletionSource<bool> tcs)
        {
            await _attachmentsService.RemoveAttachment(item, true, OnAttachmentRemoved);
            tcs.SetResult(true);
        }

        /// <summary>
        /// Removes the attachment from the question model by FileId, then from the bound list.
        /// Removing from the ObservableCollection does not run the FileAttachments setter, so
        /// DisplayFooter is raised by hand.
        /// </summary>
        private void OnAttachmentRemoved(FileAttachment fileAttachment)
        {
            _questionModel.RemoveAttachment(fileAttachment.FileId);
            FileAttachments.Remove(fileAttachment);
            OnPropertyChanged(nameof(DisplayFooter));
        }

        /// <summary>
        /// async void: the title, list and buttons appear only after CrossMedia initialisation
        /// completes, and callers cannot await this.
        /// </summary>
        public async void Initialise(BaseQuestionModel<TDataModel> questionModel)
        {
            _questionModel = questionModel;

            // The media plugin is initialised before the buttons are built, since the camera and
            // gallery commands query CrossMedia.Current.
            await CrossMedia.Current.Initialize();

            PageTitle = AppResources.QuestionAttachments;
            SetAttachments();
            SetupNavigationButtons();
        }

        private async void SetAttachments()
        {
            var onlineAttachments = _questionModel.Attachments.Select(a => new FileAttachment
            {
                FileId = a,
                IsOnline = true
            });

            // A local entry is either a JObject with fileId and fileName, or a bare id string,
            // matching the two shapes OnNewAttachment stores; other types fail the string cast.
            var offlineAttachments = _questionModel.LocalAttachments.Select(
                a => 
                new FileAttachment {
                    FileId = a is JObject ? a["fileId"].ToString() : (string) a,
                    FileName = a is JObject ? a["fileName"].ToString() : null,
                    IsOnline = false
                });

            // Online attachments are listed first, followed by local ones in the question model's
            // order.
            var attachments = onlineAttachments.Concat(offlineAttachments);

            FileAttachments = new ObservableCollection<FileAttachment>(attachments);

            await LoadThumbnailData();
        }

        /// <summary>
        /// Iterates over a ToList snapshot, so attachments added or removed while a thumbnail load
        /// is awaited do not break the loop. Each call loads thumbnails for every entry, not just
        /// new ones.
        /// </summary>
        private async Task LoadThumbnailData()
        {
            foreach (var attachment
                     in FileAttachments.ToList())
            {
                await _attachmentsService.LoadThumbnailData(attachment);
            }
        }

        /// <summary>
        /// The stored form depends on the feature flag: a JObject holding fileId and fileName when
        /// it is on, otherwise only the id string. SetAttachments reads both shapes back.
        /// </summary>
        private async void OnNewAttachment(FileAttachment fileAttachment)
        {
            if (Feature.IsEnabled<AttachNonImageFilesQuestionnaire>())
            {
                var attachmentObject =
                    new JObject {
                        new JProperty("fileId", fileAttachment.FileId),
                        new JProperty("fileName", fileAttachment.FileName)
                    };

                _questionModel.AddAttachment(attachmentObject);
            }
            else
            {
                _questionModel.AddAttachment(fileAttachment.FileId);
            }
            

            FileAttachments.Add(fileAttachment);
            OnPropertyChanged(nameof(DisplayFooter));
            // Reloads thumbnails for the whole list, including entries that already have them.
            await LoadThumbnailData();
        }
    }
}
