/*
 * Four tests drive the inspection form's questionnaire and walkthrough fields through their models
 * and pages, each in its own process after OpenInspection opens a new F_INSPECT record. The
 * helpers chain together. Field finds a field model by type, and OpenSection and Check reach and
 * answer questions. Submit fills a required text field, saves, waits for an upload history entry
 * and reads the uploaded record back through the API service. Assertions cover both displayed
 * state, such as score, result, colour and percentage, and the JSON that the fields store or
 * upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Font;
using Roam.RestApi;
using Roam.View.Pages;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.TemplateBased;
using Roam.View.Pages.Fields.Text;
using Roam.View.Pages.Questions;
using Roam.View.Pages.Questions.Attachments;
using Roam.View.Pages.Questions.LookupQuestion;
using Roam.View.Pages.Questions.RelatedRecords;
using Roam.View.Pages.Questions.SegmentedQuestion;
using Roam.View.Pages.Questions.TextQuestion;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// The safety questionnaire and the site tour of an inspection, filled in through their models
    /// and pages, and the record that carries them uploaded to the server stand-in.
    /// </summary>
    public class QuestionnaireTests : AppTest
    {
        [Fact]
        public void QuestionnaireIsAnsweredWithScoreAndResult() => InOwnProcess(async () =>
        {
            var page = await OpenInspection();
            // Field's Single() requires exactly one questionnaire field of this template type on
            // the form.
            var questionnaire = Field<QuestionnaireFieldModel<AlvovexQuestionnaireTemplate>>(page);
            Assert.Equal("Site safety", OnMain(() => questionnaire.QuestionnaireName));

            var section = await OpenSection(questionnaire);
            var exits = OnMain(() => section.Questions.OfType<SegmentedQuestionModel<AlvovexQuestionnaireTemplate>>().Single());
            var tidy = OnMain(() => section.Questions.OfType<LookupQuestionModel<AlvovexQuestionnaireTemplate>>().Single());
            var remarks = OnMain(() => section.Questions.OfType<TextQuestionModel<AlvovexQuestionnaireTemplate>>().Single());
            // Answering "No" must show the remarks question and require comments; switching back
            // to "Yes" must hide it again.
            OnMain(() => exits.SelectedSegment = exits.Segments.Single(s => s.Label == "No"));
            Assert.True(OnMain(() => remarks.IsVisible && exits.CommentsRequired));
            OnMain(() => exits.SelectedSegment = exits.Segments.Single(s => s.Label == "Yes"));
            OnMain(() => tidy.SelectedQuestionAnswer = tidy.QuestionAnswers.Single(a => a.Label == "Fair"));

            Assert.False(OnMain(() => remarks.IsVisible));
            // A score of 2 out of 3 appears in the summary as 66%, so the percentage is cut down,
            // not rounded up from 66.7.
            Assert.Equal(2, OnMain(() => questionnaire.Score));
            Assert.Equal("Pass", OnMain(() => questionnaire.Result));
            Assert.Equal("Pass 66% (2/3)", OnMain(() => questionnaire.ResultSummary));
            Assert.Equal(Color.FromHex("00B050"), OnMain(() => questionnaire.ResultColor));
            // OK closes the question page; the stored value is only checked once the form is shown
            // again.
            await Run(OnMain(() => FindCommand(ShownPage(), AppResources.OK)));
            await WaitForPage<FormPage>();
            // RecordValue holds JSON whose score matches the displayed one.
            Assert.Equal(2, (double)JObject.Parse(OnMain(() => questionnaire.RecordValue.Value))["score"]);

            // Picking the same template again starts over on the new data.
            OnMain(() => { questionnaire.QuestionnaireData = JObject.Parse(questionnaire.SelectedTemplate.Template); questionnaire.SaveFieldValue(); return 0; });
            // The first question's answer and the stored score are both gone after the reset.
            Assert.Null(OnMain(() => questionnaire.QuestionnaireSections[0].Questions[0].Result));
            Assert.Null(JObject.Parse(OnMain(() => questionnaire.RecordValue.Value))["score"]);
        });

        [Fact]
        public void WalkthroughIsSteppedThrough() => InOwnProcess(async () =>
        {
            var page = await OpenInspection();
            var walkthrough = Field<QuestionnaireFieldModel<AlvovexWalkthroughTemplate>>(page);
            // FirstIncompleteTaskName is read by reflection through Member; before any ticks it
            // names the first section.
            Assert.Equal("1 Entrance", Member<string>(walkthrough, "FirstIncompleteTaskName"));

            await Run(Member<ICommand>(walkthrough, "WalkthroughSelectedCommand"));
            var overview = await WaitForPage<WalkthroughQuestionnairePage>();
            // The overview's single photo is an id whose template file bytes the repository holds.
            Assert.NotNull(App.IocContainer.Resolve<IRepository>().GetTemplateFileBytes((string)overview.Photos.Single()));
            var sections = OnMain(() => overview.QuestionnaireSections.ToList());
            await Run(overview.SectionSelectedCommand, sections[0]);
            var first = await WaitForPage<WalkthroughQuestionPage>();
            Check(first.QuestionnaireSection);
            // The arrow command moves on to the next section; the wait requires a different page
            // instance.
            await Run(OnMain(() => FindCommand(first, FontAwesomeIcons.ArrowRightLong)));
            await WaitFor(() => ShownPage() is WalkthroughQuestionPage next && next != first, "the next section");
            var second = (WalkthroughQuestionPage)ShownPage();
            // The new page shows the same section object as the overview's second entry.
            Assert.Same(sections[1], second.QuestionnaireSection);
            Check(second.QuestionnaireSection);
            await Run(OnMain(() => FindCommand(second, AppResources.OK)));
            await WaitForPage<WalkthroughQuestionnairePage>();

            // Once both sections are ticked, no incomplete task remains and the walkthrough shows
            // 100%.
            Assert.Null(Member<string>(walkthrough, "FirstIncompleteTaskName"));
            Assert.Equal("100%", OnMain(() => walkthrough.PercentageLabel));
            Assert.Equal(100, (double)JObject.Parse(OnMain(() => walkthrough.RecordValue.Value))["percentage"]);
        });

        [Fact]
        public void QuestionnaireAndWalkthroughAreUploadedWithTheRecord() => InOwnProcess(async () =>
        {
            var page = await OpenInspection();
            var questionnaire = Field<QuestionnaireFieldModel<AlvovexQuestionnaireTemplate>>(page);
            var walkthrough = Field<QuestionnaireFieldModel<AlvovexWalkthroughTemplate>>(page);
            // Here the answers are set on the models directly, without opening the question page.
            var questions = OnMain(() => questionnaire.QuestionnaireSections[0].Questions.ToList());
            var exits = questions.OfType<SegmentedQuestionModel<AlvovexQuestionnaireTemplate>>().Single();
            var tidy = questions.OfType<LookupQuestionModel<AlvovexQuestionnaireTemplate>>().Single();
            OnMain(() => exits.SelectedSegment = exits.Segments.Single(s => s.Label == "Yes"));
            // With "Yes", choosing "Good" makes the uploaded score 3, where "Yes" and "Fair" gave
            // 2.
            OnMain(() => tidy.SelectedQuestionAnswer = tidy.QuestionAnswers.Single(a => a.Label == "Good"));
            // Only the first of the two walkthrough sections is ticked, so the upload expects 50%.
            OnMain(() => { Check(walkthrough.QuestionnaireSections[0]); return 0; });

            // The checklist's only template was chosen by itself; cleared on its page, the form shows it empty.
            var checklist = OnMain(() => Views<FormFieldContent>(page).Single(c => c.LabelText == "Checklist"));
            Assert.Equal("Site safety", OnMain(() => checklist.DisplayValue));
            await Run(OnMain(() => checklist.TappedCommand));
            // Answers "Yes" to the alert titled Clear and returns null for any other alert.
            Answer((title, message, buttons) => title == AppResources.Clear ? AppResources.Yes : null);
            await Run(OnMain(() => FindCommand(ShownPage(), "\uE912")));
            await WaitForPage<FormPage>();
            Assert.Null(OnMain(() => checklist.DisplayValue));

            var uploaded = await Submit(page);
            // The cleared checklist uploads a null value.
            Assert.Null((string)uploaded["INS_QTEMPLATE"]);
            var questionnaireValue = JObject.Parse((string)uploaded["INS_QUESTIONNAIRE"]);
            Assert.Equal("Pass", (string)questionnaireValue["result"]);
            Assert.Equal(3, (double)questionnaireValue["score"]);
            Assert.Equal("Yes", (string)questionnaireValue["sections"][0]["questions"][0]["result"]);
            var walkthroughValue = JObject.Parse((string)uploaded["INS_WALKTHROUGH"]);
            Assert.Equal(50, (double)walkthroughValue["percentage"]);
        });

        [Fact]
        public void QuestionGetsARelatedRecordAndAnAttachment() => InOwnProcess(async () =>
        {
            // A blank 20 x 20 PNG is enough, since only the attachment count is checked.
            var photo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new SKBitmap(20, 20))
            {
                File.WriteAllBytes(photo, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            Environment.SetEnvironmentVariable("ROAM_PHOTO", photo);
            var page = await OpenInspection();
            var questionnaire = Field<QuestionnaireFieldModel<AlvovexQuestionnaireTemplate>>(page);
            var section = await OpenSection(questionnaire);
            var exits = OnMain(() => section.Questions.OfType<SegmentedQuestionModel<AlvovexQuestionnaireTemplate>>().Single());

            await Run(exits.OpenAttachmentsCommand);
            var attachmentsPage = await WaitForPage<AttachmentsPage<AlvovexQuestionnaireTemplate>>();
            var attachments = (AttachmentsPageModel<AlvovexQuestionnaireTemplate>)attachmentsPage.BindingContext;
            // The action buttons appear only after loading, so the test waits before taking the
            // first one.
            await WaitFor(() => OnMain(() => attachments.ActionButtons?.Any()) == true, "the attachment buttons");
            await Run(OnMain(() => attachments.ActionButtons.First().Command));
            // One attachment must show both on the page and in the question's local attachments.
            Assert.Single(OnMain(() => attachments.FileAttachments));
            Assert.Single(OnMain(() => exits.LocalAttachments));
            await Run(OnMain(() => attachments.BackButton.Command));

            await Run(exits.OpenRelatedRecordsCommand);
            var relatedPage = await WaitForPage<RelatedRecordsPage<AlvovexQuestionnaireTemplate>>();
            var related = (RelatedRecordsPageModel<AlvovexQuestionnaireTemplate>)relatedPage.BindingContext;
            Assert.True(OnMain(() => related.DisplayFooter));
            await Run(OnMain(() => related.ActionButtons.First().Command));
            var action = await WaitForPage<FormPage>();
            OnMain(() => Field<TextFieldModel>(action).TextValue = "Clear the fire exit");
            // Saving the new child form returns to the related records page, which must then list
            // one record.
            await OnMain(() => action.Model.SaveForm(null, false));
            await WaitForPage<RelatedRecordsPage<AlvovexQuestionnaireTemplate>>();
            Assert.Single(OnMain(() => related.Records));
            await Run(OnMain(() => related.ActionButtons.Last().Command));

            var uploaded = await Submit(page);
            var question = JObject.Parse((string)uploaded["INS_QUESTIONNAIRE"])["sections"][0]["questions"][0];
            // The upload may carry the attachment under either key; either way there must be
            // exactly one entry.
            Assert.Single(question["photosData"] ?? question["filesData"]);
            var child = await GetRecord("F_ACTION", (string)uploaded["INS_ACTIONS"].Single()["UniqueId"]);
            Assert.Equal("Clear the fire exit", (string)child["ACT_DESC"]);
            // The child record points back to the first question, index 0.
            Assert.Equal(0, (int)JObject.Parse((string)child["ACT_QUESTION"])["questionIndex"]);
        });

        /// <summary>
        /// Logs in to a fresh server stand-in and opens a new inspection once the first download is in.
        /// </summary>
        private static async Task<FormPage> OpenInspection()
        {
            // Each test gets a freshly started server and a new login.
            await StartLoggedIn(StartServer());
            return await OpenNewForm("F_INSPECT");
        }

        /// <summary>
        /// A property of a model that the app keeps internal.
        /// </summary>
        private static T Member<T>(object model, string name) => OnMain(() => (T)model.GetType().GetProperty(name).GetValue(model));

        private static T Field<T>(FormPage page) => OnMain(() => page.Model.Sections.SelectMany(s => s.Fields).OfType<T>().Single());

        private static async Task<QuestionnaireSectionModel<AlvovexQuestionnaireTemplate>> OpenSection(QuestionnaireFieldModel<AlvovexQuestionnaireTemplate> questionnaire)
        {
            // Opens the first section, and then returns the section model shown on its question
            // page.
            await Run(questionnaire.SectionSelectedCommand, OnMain(() => questionnaire.QuestionnaireSections[0]));
            return (await WaitForPage<QuestionPage<AlvovexQuestionnaireTemplate>>()).QuestionnaireSection;
        }

        /// <summary>
        /// Ticks the walkthrough section's checkbox.
        /// </summary>
        private static void Check(QuestionnaireSectionModel<AlvovexWalkthroughTemplate> section)
        {
            var box = OnMain(() => section.Questions.OfType<SegmentedQuestionModel<AlvovexWalkthroughTemplate>>().Single());
            // Matched by DisplayLabel against the localized Yes.
            OnMain(() => box.SelectedSegment = box.Segments.Single(s => s.DisplayLabel == AppResources.Yes));
        }

        private static async Task<Dictionary<string, JToken>> Submit(FormPage page)
        {
            // The first required text field gets a value before saving.
            OnMain(() => page.Model.Sections.SelectMany(s => s.Fields).OfType<TextFieldModel>().First(f => f.IsRequired).TextValue = "Yard");
            await OnMain(() => page.Model.SaveForm(null, false));
            // The upload follows the save without being awaited, so the test waits for a history
            // entry. Single() then requires exactly one upload.
            await WaitFor(() => App.DB.GetAllUploadHistoryItems().Any(), "the upload");
            return await GetRecord("F_INSPECT", App.DB.GetAllUploadHistoryItems().Single().ServerId);
        }

        private static async Task<Dictionary<string, JToken>> GetRecord(string formId, string recordId)
        {
            // Returns the record's values keyed by field id, as the server holds them.
            return (await App.IocContainer.Resolve<IRoamApiService>().GetRecord(formId, recordId)).Values;
        }
    }
}
