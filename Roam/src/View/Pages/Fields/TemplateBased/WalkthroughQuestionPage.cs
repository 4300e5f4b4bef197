/*
 * Puts a walkthrough section's details and photos above its questions by reusing
 * WalkthroughQuestionnairePage.DetailsView. The questions come from a repeater bound to this
 * page's Questions, and QuestionDataTemplateSelector picks each question's view. Details, Photos,
 * HasNextSection and OpenNextSectionCallback are only read while the content and toolbar are
 * built, so the opener sets them before then.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Font;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Questions;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.TemplateBased
{
    /// <summary>
    /// Modal page for one walkthrough section: its details and photos above its questions. Besides
    /// OK, a section with a following one has a button that closes this page and opens the next.
    /// </summary>
    public class WalkthroughQuestionPage : QuestionPage<AlvovexWalkthroughTemplate>
    {
        /// <summary>
        /// Used only to read the photo bytes that DetailsView shows.
        /// </summary>
        private readonly IRepository _repository;

        public string Details { get; set; }

        public JArray Photos { get; set; }

        public bool HasNextSection { get; set; }

        public Action<QuestionnaireSectionModel<AlvovexWalkthroughTemplate>> OpenNextSectionCallback { get; set; }

        public WalkthroughQuestionPage(IRepository repository)
        {
            _repository = repository;
        }

        protected override Xamarin.Forms.View GetContentView()
        {
            return new StackLayout
            {
                Children =
                {
                    WalkthroughQuestionnairePage.DetailsView(_repository, Details, Photos),
                    new RepeaterView
                    {
                        BindingContext = this,
                        ItemTemplate = new QuestionDataTemplateSelector<AlvovexWalkthroughTemplate>(),
                        Padding = new Thickness(20, 30, 20, 0),
                        Spacing = 0
                    }.Bind(RepeaterView.ItemsSourceProperty, nameof(Questions))
                }
            };
        }

        protected override Xamarin.Forms.View GetToolbar()
        {
            // The star column takes the width the arrow button leaves. OK sits in column 0 and
            // fills the whole row when there is no next section.
            var toolbar = new Grid
            {
                Margin = new Thickness(20, 0, 20, 20),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { ToolbarButton(AppResources.OK, null, CloseCommand) }
            };

            if (HasNextSection)
            {
                // The arrow text is an icon glyph, which is why FontAwesome Light is passed as the
                // font instead of the default that OK gets with null.
                toolbar.Children.Add(ToolbarButton(FontAwesomeIcons.ArrowRightLong, FontAwesome.Light, new DebouncedCommand(OpenNextSection)).SetGridColumn(1));
            }

            return toolbar;
        }

        private static Button ToolbarButton(string text, string fontFamily, ICommand command)
        {
            return new Button
            {
                HeightRequest = 56,
                Text = text,
                FontFamily = fontFamily,
                BackgroundColor = Styles.Palette.Common.Accent500,
                TextColor = Color.White,
                CornerRadius = 5,
                FontSize = 17,
                Command = command
            };
        }

        /// <summary>
        /// DebouncedCommand hands in a TaskCompletionSource, and this method completes it only
        /// after the pop and the callback have run.
        /// </summary>
        private async void OpenNextSection(TaskCompletionSource<bool> tcs)
        {
            // OnClose runs before the page is removed. The callback waits for the pop, so the next
            // section is opened only once this modal is gone.
            OnClose();
            await Navigation.PopModalAsync();
            // Passes this page's own section, and the callback works out which one follows. With
            // no callback set, the button only closes the page.
            OpenNextSectionCallback?.Invoke(QuestionnaireSection);
            tcs.SetResult(true);
        }
    }
}
