/*
 * Runs one job end to end: log in against a test server, open a new F_INSPECT record, check that
 * saving with the required title empty is refused, fill every shown editable field, submit, and
 * read the uploaded record back from the server. The test sets ROAM_PHOTO, ROAM_POSITION and
 * ROAM_SIGNATURE before the app starts, and the upload is then expected to carry latitude 51.5 and
 * longitude -0.12. Fill chooses the input by the model's type and recurses into the subform's
 * child page. Every step that touches pages or models goes through OnMain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json.Linq;
using Roam.Data.Model;
using Roam.Services;
using Roam.View.Controls;
using Roam.View.Pages;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Attachments;
using Roam.View.Pages.Fields.Date;
using Roam.View.Pages.Fields.File;
using Roam.View.Pages.Fields.Location;
using Roam.View.Pages.Fields.Lookup;
using Roam.View.Pages.Fields.Matrix;
using Roam.View.Pages.Fields.MultiLookup;
using Roam.View.Pages.Fields.Number;
using Roam.View.Pages.Fields.Signature;
using Roam.View.Pages.Fields.Subform;
using Roam.View.Pages.Fields.Text;
using Roam.View.Pages.Fields.Time;
using Roam.View.Pages.NewTask;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// A new record filled in from the New task tab, refused while a required field is empty, then
    /// submitted, uploaded to the server stand-in and kept in the upload history.
    /// </summary>
    public class FormJobTests : AppTest
    {
        [Fact]
        public void FilledRecordIsSubmittedAndUploaded() => InOwnProcess(async () =>
        {
            // A blank 40 x 30 PNG in the temp folder, named by a Guid, given to the app through
            // ROAM_PHOTO.
            var photo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new SKBitmap(40, 30))
            {
                File.WriteAllBytes(photo, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            Environment.SetEnvironmentVariable("ROAM_PHOTO", photo);
            Environment.SetEnvironmentVariable("ROAM_POSITION", "51.5,-0.12");
            Environment.SetEnvironmentVariable("ROAM_SIGNATURE", "5,5 30,20");

            var server = StartServer();
            await StartLoggedIn(server);
            var page = await OpenNewForm("F_INSPECT");
            // The field models are listed once and reused, so the later checks read the same
            // models the fill wrote.
            var fields = OnMain(() => page.Model.Sections.SelectMany(s => s.Fields).ToList());
            Assert.Equal(new[] { "General", "Site", "Evidence", "Actions", "Checks" }, OnMain(() => page.Model.FilteredSections.Select(s => s.Name).ToArray()));
            // Assigned to is filled in before the user touches the form, with the name of the user
            // who logged in.
            Assert.Equal("alice", OnMain(() => fields.Single(f => f.FieldName == "Assigned to").FormDisplayValue));

            // Single requires exactly one required text field; it is still empty, so the first
            // save must fail on it.
            var title = fields.OfType<TextFieldModel>().Single(f => f.IsRequired);
            await OnMain(() => page.Model.SaveForm(null, false));
            Assert.Contains(Alerts, a => a.Title == title.FieldName && a.Message == AppResources.RequiredField);
            // The refused save leaves the same page shown.
            Assert.Same(page, ShownPage());

            foreach (var field in ShownEditableFields(page))
            {
                await Fill(page, field);
            }
            // The label appears only after the matrix has Likely and Major picked, which Fill
            // does.
            Assert.Contains(OnMain(() => Views<Label>(page).ToList()), l => l.Text == "High risk");
            await OnMain(() => page.Model.SaveForm(null, false));
            // The form page closing shows the submit was accepted; the upload is awaited
            // separately below.
            await WaitFor(() => !(ShownPage() is FormPage), "the submitted form to close");

            await WaitFor(() => App.DB.GetAllUploadHistoryItems().Any(), "the upload history entry");
            var history = App.DB.GetAllUploadHistoryItems().Single();
            // The upload history's ServerId is the id the server gave the record, so it is used to
            // fetch it back.
            var uploaded = GetRecord(server, "F_INSPECT", history.ServerId);
            var values = (JObject)uploaded["values"];
            Assert.Equal(OnMain(() => title.TextValue), (string)values["INS_TITLE"]);
            // 7 is the value Fill enters in every number field.
            Assert.Equal("7", (string)values["INS_COUNT"]);
            // The server gives the date as yyyy-MM-dd in displayValue.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), (string)values["INS_DATE"]["displayValue"]);
            Assert.Equal("09:30:00", (string)values["INS_TIME"]["displayValue"]);
            Assert.Equal(("51.5", "-0.12"), ((string)values["INS_LAT"], (string)values["INS_LNG"]));
            Assert.All(new[] { "INS_STATUS", "INS_HAZARDS", "INS_SITE", "INS_PHOTOS", "INS_REPORT", "INS_SIGNATURE", "INS_ACTIONS" },
                key => Assert.True(values[key]?.HasValues, key));
            Assert.Equal("RISKRES_4", (string)values["INS_RISK"]["enumValue"]);
            // The multi component lookup offers the sites of its filter (the north region).
            var otherSites = fields.OfType<MultiLookupFieldModel>().Single(f => f.FieldName == "Other sites visited");
            // Only F_SITE_0001 and F_SITE_0003 are offered, the sites that the field's filter lets
            // through.
            Assert.Equal(new[] { "F_SITE_0001", "F_SITE_0003" }, OnMain(() => otherSites.LookupValues.Select(v => v.Value).OrderBy(v => v).ToArray()));
            // Fill toggles only the first offered site, so the upload holds that one id.
            Assert.Equal(OnMain(() => otherSites.LookupValues.First().Value), (string)values["INS_OTHER_SITES"].Single()["UniqueId"]);
        });

        /// <summary>
        /// The editable fields of the form's shown pages.
        /// </summary>
        private static List<BaseFieldModel> ShownEditableFields(FormPage page) => OnMain(() =>
            page.Model.FilteredSections.SelectMany(s => s.Fields).Where(f => page.Model.IsFieldVisible(f) && f.ElementEditable()).ToList());

        /// <summary>
        /// Enters a value the way the field's view does and writes it back.
        /// </summary>
        private static async Task Fill(FormPage page, BaseFieldModel field)
        {
            switch (field)
            {
                case TextFieldModel text:
                    // Adding the field name gives each text field a distinct value, which the
                    // title check above relies on.
                    OnMain(() => text.TextValue = "Roof " + text.FieldName);
                    break;
                case NumberFieldModel number:
                    OnMain(() => number.NumberValue = "7");
                    break;
                case DateFieldModel date:
                    OnMain(() => date.DateValue = DateTime.Today);
                    break;
                case TimeFieldModel time:
                    OnMain(() => time.TimeValue = new TimeSpan(9, 30, 0));
                    break;
                case LookupFieldModel lookup:
                    OnMain(() => lookup.SelectedValue = lookup.LookupValues.First());
                    break;
                case MultiLookupFieldModel multiLookup:
                    // Take(1) toggles only the first value; ToList copies it before ForEach
                    // changes the selection.
                    OnMain(() => { multiLookup.LookupValues.Take(1).ToList().ForEach(multiLookup.ToggleValue); return 0; });
                    break;
                case MatrixFieldModel _:
                    // Each axis is picked from the picker that offers its value.
                    foreach (var label in new[] { "Likely", "Major" })
                    {
                        OnMain(() =>
                        {
                            // The picker is found by the label among its items, so each axis is
                            // set without knowing which picker is which; Single fails on none or
                            // more than one.
                            var picker = Views<CustomPicker>(page).Single(p => p.ItemsSource?.OfType<AlvovexMatrixValue>().Any(v => v.Label == label) == true);
                            return picker.SelectedItem = picker.ItemsSource.OfType<AlvovexMatrixValue>().Single(v => v.Label == label);
                        });
                    }
                    break;
                case LocationFieldModel location:
                    await Run(location.TappedCommand);
                    break;
                case AttachmentsFieldModel attachments:
                    await Run(attachments.TakePhotoCommand);
                    break;
                case FileFieldModel file:
                    await Run(file.PickPhotosCommand);
                    break;
                case SubformFieldModel subform:
                    await Run(subform.AddRecordCommand);
                    // Adding a record opens a child form page; its fields are filled the same way,
                    // then it is saved and the parent waits for one subform record.
                    var child = await WaitForPage<FormPage>();
                    foreach (var childField in ShownEditableFields(child))
                    {
                        await Fill(child, childField);
                    }
                    await OnMain(() => child.Model.SaveForm(null, false));
                    await WaitFor(() => OnMain(() => subform.Records.Count) == 1, "the subform record");
                    break;
                case SignatureFieldModel signature:
                    // Signing opens the signature pad page, and the pad's command is found by its
                    // icon text and run.
                    OnMain(() => { signature.SignCommand.Execute(null); return 0; });
                    var pad = await WaitForPage<SignatureFieldPage>();
                    await Run(OnMain(() => FindCommand(pad, "\uE925")));
                    break;
            }
            // Every field is saved after its input, including types with no case above, so the
            // value reaches the record before submit.
            OnMain(() => { field.Save(); return 0; });
        }

        private static JObject GetRecord(string server, string formId, string recordId)
        {
            using (var client = Client())
            {
                // The record is fetched by form id and objInstanceId; .Result blocks until the
                // reply is parsed.
                return JObject.Parse(client.GetStringAsync($"{server}/rest/roam/form/{formId}?objInstanceId={recordId}").Result);
            }
        }
    }
}
