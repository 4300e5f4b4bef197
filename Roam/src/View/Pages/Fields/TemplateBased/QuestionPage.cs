/*
 * Shows one questionnaire section's questions as a modal page and runs a close callback when it is
 * left. The opener sets QuestionnaireSection, Record, Editable and OnCloseCallback. The first time
 * the page appears it logs the record, shows a wait indicator, and then builds a scrolling grid.
 * The grid holds a nav bar, the subclass's content view and the subclass's toolbar. Closing
 * through CloseCommand runs the callback, pops the modal page and then completes the command's
 * task. The hardware back button runs the same callback before the default back handling.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Questions;
using Serilog;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.TemplateBased
{
    /// <summary>
    /// Subclasses only supply the middle and bottom rows of the layout. TDataModel must match the
    /// section model passed in through QuestionnaireSection.
    /// </summary>
    public abstract class QuestionPage<TDataModel> : BaseContentPage where TDataModel : TemplateBasedDataModel, new()
    {
        /// <summary>
        /// One-way bindable property, so a section bound from outside flows into the page but is
        /// never pushed back.
        /// </summary>
        public static BindableProperty QuestionnaireSectionProperty = BindableProperty.Create(
                nameof(QuestionnaireSection), typeof(QuestionnaireSectionModel<TDataModel>),
                typeof(TemplateBasedFieldContent<TDataModel>), default(QuestionnaireSectionModel<TDataModel>),
                BindingMode.OneWay);
        private AlvovexRecord _record;
        private bool _editable;
        private Action _onCloseCallback;
        private ICommand _closeCommand;

        protected abstract Xamarin.Forms.View GetContentView();

        protected abstract Xamarin.Forms.View GetToolbar();

        public QuestionnaireSectionModel<TDataModel> QuestionnaireSection
        {
            get => (QuestionnaireSectionModel<TDataModel>) GetValue(QuestionnaireSectionProperty);
            set => SetValue(QuestionnaireSectionProperty, value);
        }
        public AlvovexRecord Record
        {
            get => _record;
            set
            {
                if (Equals(_record, value))
                {
                    return;
                }
                _record = value;
                OnPropertyChanged(nameof(Record));
            }
        }
        public bool Editable
        {
            get => _editable;
            set
            {
                if (_editable == value)
                {
                    return;
                }
                _editable = value;
                OnPropertyChanged(nameof(Editable));
            }
        }

        public Action OnCloseCallback
        {
            get => _onCloseCallback;
            set
            {
                if (Equals(_onCloseCallback, value))
                {
                    return;
                }
                _onCloseCallback = value;
                OnPropertyChanged(nameof(OnCloseCallback));
            }
        }

        /// <summary>
        /// Null until a section is set. Subclass views bind to this property by name.
        /// </summary>
        public IEnumerable Questions => QuestionnaireSection?.Questions;

        /// <summary>
        /// Stays null until OnAppearing creates it. That happens before GetToolbar is called, so a
        /// toolbar built there can use it.
        /// </summary>
        protected ICommand CloseCommand
        {
            get => _closeCommand;

            set
            {
                if (Equals(_closeCommand, value))
                {
                    return;
                }
                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        /// <summary>
        /// The callback runs before the pop, so the opener sees the page's final state while it is
        /// still on screen. The task is completed only after the pop has finished.
        /// </summary>
        private async void Close(TaskCompletionSource<bool> tcs)
        {
            OnClose();
            await Navigation.PopModalAsync();
            tcs.SetResult(true);
        }

        /// <summary>
        /// Back-button closing does not go through Close, so the callback is invoked here; base
        /// handling then performs the normal back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnClose();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Does nothing when no callback was assigned.
        /// </summary>
        protected void OnClose()
        {
            OnCloseCallback?.Invoke();
        }

        /// <summary>
        /// Notes in the log which record the page opens and whether it may be edited.
        /// </summary>
        private void LogEditing(AlvovexRecord record, bool editable)
        {
            Log.Information("Editing {Title} of record {RecordId}, editable: {Editable}", Title, record?.Id, editable);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Content is built only once, so later appearances, for example after a page pushed on
            // top is closed, keep the existing views and their state.
            if(Content != null)
                return;
                
            LogEditing(Record, Editable);
            // The placeholder is shown, and Task.Yield then gives control back so it can be
            // displayed before the heavier layout is built.
            Content = new ActivityViewControl(AppResources.PleaseWait);
            await Task.Yield();
            // Must be assigned before GetToolbar below, which may read CloseCommand.
            CloseCommand = new DebouncedCommand(Close);
            var navBar = new NavBar(Title, "\uE900", CloseCommand, Color.White, 12);

            Content = new StackLayout
            {
                Children =
                {
                    new ScrollView
                    {
                        // Three auto-height rows hold the nav bar, the content and the toolbar.
                        // All of them sit inside the ScrollView, so the nav bar scrolls together
                        // with the questions.
                        Content = new Grid
                        {
                            RowSpacing = 0,
                            BackgroundColor = Color.White,
                            RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Auto }
                            },
                            Children =
                            {
                                navBar.SetGridRow(0),
                                GetContentView().SetGridRow(1),
                                GetToolbar().SetGridRow(2)
                            }
                        }
                    }
                }
            };
        }
    }
}
