/*
 * Builds the walkthrough overview on its first appearance from the properties its opener set: a
 * nav bar, the shared details view and one card per section. The nav bar's back command and the
 * hardware back button both run OnCloseCallback and then leave the page. Each section card gets a
 * tap recognizer that passes its section model to SectionSelectedCommand. DetailsView is internal
 * and static so that the section page shows details and photos the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Font;
using Roam.Infrastructure;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Fields.TemplateBased.Views;
using Roam.View.Pages.Questions;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.TemplateBased
{
    /// <summary>
    /// Overview of a walkthrough: its details and photos above the list of sections. Tapping a
    /// section runs SectionSelectedCommand; closing the page runs OnCloseCallback.
    /// </summary>
    public class WalkthroughQuestionnairePage : BaseContentPage
    {
        /// <summary>
        /// Handed to DetailsView to read the photos' file bytes.
        /// </summary>
        private readonly IRepository _repository;

        public string Details { get; set; }

        public JArray Photos { get; set; }

        /// <summary>
        /// Used as the repeater's ItemsSource, so each model in it becomes one
        /// QuestionnaireSectionContent card.
        /// </summary>
        public ExtendedObservableCollection<QuestionnaireSectionModel<AlvovexWalkthroughTemplate>> QuestionnaireSections { get; set; }

        public ICommand SectionSelectedCommand { get; set; }

        public Action OnCloseCallback { get; set; }

        public WalkthroughQuestionnairePage(IRepository repository)
        {
            _repository = repository;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Built once, when the properties set by the opener are known.
            if (Content != null)
                return;

            var sections = new RepeaterView
            {
                Spacing = 10,
                Padding = new Thickness(20, 10, 20, 20),
                ItemTemplate = new DataTemplate(typeof(QuestionnaireSectionContent<AlvovexWalkthroughTemplate>)),
            };
            // The command and the section model are read from the handler's arguments as each card
            // is created. A card built after SectionSelectedCommand changes uses the new command.
            sections.ItemCreated += (sender, args) =>
                args.View.GestureRecognizers.Add(new TapGestureRecognizer { Command = SectionSelectedCommand, CommandParameter = args.Model });
            // The ItemCreated handler is attached before the items are assigned, so cards created
            // from this source already carry their recognizer.
            sections.ItemsSource = QuestionnaireSections;

            // The callback runs before the pop, while this page is still on the modal stack; tcs
            // is completed only once the pop has finished.
            var closeCommand = new DebouncedCommand(async tcs =>
            {
                OnCloseCallback?.Invoke();
                await Navigation.PopModalAsync();
                tcs.SetResult(true);
            });

            Content = new ScrollView
            {
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Children =
                    {
                        new NavBar(Title, Icons.Back, closeCommand, Color.White, 12),
                        DetailsView(_repository, Details, Photos),
                        sections
                    }
                }
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // The callback runs here too, because the hardware back button goes around the nav bar
            // command. The base handling then decides the navigation.
            OnCloseCallback?.Invoke();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The details text and the photos of a walkthrough or one of its sections; the photos are
        /// template files, named by their ids.
        /// </summary>
        internal static Xamarin.Forms.View DetailsView(IRepository repository, string details, JArray photos)
        {
            // The horizontal padding matches the 20 units used by the section list and the
            // question repeater.
            var view = new StackLayout { Padding = new Thickness(20, 0), Spacing = 10 };
            // No label is added when details has no value, so a walkthrough without text shows
            // only its photos.
            if (details.HasValue())
            {
                view.Children.Add(new Label
                {
                    Text = details,
                    FontFamily = RobotoFont.Light,
                    FontSize = 17,
                    TextColor = Palette.Common.TextColor
                });
            }

            // A null photos array is treated as empty. Each entry is cast to a string id and its
            // bytes are fetched, and entries with no bytes are skipped. For example, ["a","b"]
            // where only "a" has a file gives a single image.
            foreach (var bytes in (photos ?? new JArray()).Select(p => repository.GetTemplateFileBytes((string) p)).Where(b => b != null))
            {
                view.Children.Add(new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 200,
                    Source = ImageSource.FromStream(() => new MemoryStream(bytes))
                });
            }

            return view;
        }
    }
}
