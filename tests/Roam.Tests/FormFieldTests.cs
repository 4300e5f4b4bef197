/*
 * Checks each field type's save rule on the app's shared repository. Every test gets a fresh form
 * and section with Guid ids, adds a field of the type under test, takes that field's model from a
 * new record, sets a value as the field's view would, calls Save and reads back from the
 * repository what was stored. The repository comes from DataTestDatabase.AppRepository, built once
 * and shared by all tests. Run executes a command and waits for commands that finish
 * asynchronously, as the location field's tap does.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Data;
using Roam.Data.Model;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Date;
using Roam.View.Pages.Fields.DisplayText;
using Roam.View.Pages.Fields.Location;
using Roam.View.Pages.Fields.Lookup;
using Roam.View.Pages.Fields.Matrix;
using Roam.View.Pages.Fields.MultiLookup;
using Roam.View.Pages.Fields.Number;
using Roam.View.Pages.Fields.Text;
using Roam.View.Pages.Fields.Time;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// Each field type's rule: the value entered in its model and the value then stored for the
    /// record, on a fresh database of the app's own container.
    /// </summary>
    public class FormFieldTests
    {
        /// <summary>
        /// Static and built lazily, so every test of the class writes to the same database; the
        /// Guid ids below keep their rows apart.
        /// </summary>
        private static readonly IRepository Repository = DataTestDatabase.AppRepository;

        private readonly AlvovexForm _form = new AlvovexForm { UniqueId = Guid.NewGuid().ToString(), Name = "Inspection", IsCreatable = true };
        private readonly AlvovexFormSection _section;

        /// <summary>
        /// xUnit builds a new instance per test, so each test inserts a form and section of its
        /// own.
        /// </summary>
        public FormFieldTests()
        {
            _section = new AlvovexFormSection { UniqueId = Guid.NewGuid().ToString(), FormId = _form.UniqueId, Name = "Main", CanView = true };
            Repository.InsertOrReplace(_form);
            Repository.InsertOrReplace(_section);
        }

        /// <summary>
        /// The field is named after its type and stored in this test's section; reference carries
        /// the lookup id, the matrix id, or, for location components, the location field's id.
        /// </summary>
        private AlvovexFormField Field(RoamFormFieldType type, string reference = null, bool required = false)
        {
            var field = new AlvovexFormField
            {
                UniqueId = Guid.NewGuid().ToString(), Name = type.ToString(), Type = (int)type, SectionId = _section.UniqueId,
                Reference = reference, Required = required, IsCreatable = true
            };
            Repository.InsertOrReplace(field);
            return field;
        }

        /// <summary>
        /// The model of the field in a new record of the form.
        /// </summary>
        private TModel Model<TModel>(AlvovexFormField field, AlvovexRecord record = null) where TModel : BaseFieldModel
        {
            // A new record is made unless one is passed; the location test passes its own so the
            // component fields can be read from the same record.
            record = record ?? Repository.NewRecord(_form, null);
            // IsType fails the test when the field's handler built a model of another type, and
            // returns the model typed.
            return Assert.IsType<TModel>(record.GetValueForField(field).FieldHandler.FieldModel);
        }

        private string Stored(BaseFieldModel model)
        {
            // Reads from the repository, not the model, so the test sees what Save wrote.
            return Repository.GetRecordValue(model.RecordValue.Record, model.RecordValue.Field).Value;
        }

        private static async Task Run(ICommand command)
        {
            command.Execute(null);
            // Up to 200 polls of 25 ms, about 5 seconds; when time runs out the loop just ends and
            // the assertions that follow fail.
            for (var i = 0; i < 200 && !command.CanExecute(null); i++)
            {
                await Task.Delay(25);
            }
        }

        [Fact]
        public void TextKeepsOneLineAndMemoKeepsItsLines()
        {
            var text = Model<TextFieldModel>(Field(RoamFormFieldType.Text));
            text.TextValue = "one" + Environment.NewLine + "two";
            text.Save();
            // A Text field turns the line break into a space: "one", newline, "two" is stored as
            // "one two".
            Assert.Equal("one two", Stored(text));

            text.TextValue = " ";
            text.Save();
            // A value that is only white space is stored as null.
            Assert.Null(Stored(text));

            var memo = Model<TextFieldModel>(Field(RoamFormFieldType.Memo));
            memo.TextValue = "one" + Environment.NewLine + "two";
            memo.Save();
            // A Memo field keeps the line break as entered.
            Assert.Equal("one" + Environment.NewLine + "two", Stored(memo));
        }

        [Fact]
        public void NumbersRefuseTextThatIsNotTheirType()
        {
            var integer = Model<NumberFieldModel>(Field(RoamFormFieldType.Integer));
            integer.NumberValue = "42";
            // 4.5 is not an integer, so this assignment is refused and 42 stays, as the stored
            // value shows.
            integer.NumberValue = "4.5";
            integer.Save();
            Assert.Equal("42", Stored(integer));

            var number = Model<NumberFieldModel>(Field(RoamFormFieldType.Decimal));
            number.NumberValue = "4.5";
            number.Save();
            Assert.Equal("4.5", Stored(number));
        }

        [Fact]
        public void DateAndTimeAreStoredInTheirDatabaseFormats()
        {
            var date = Model<DateFieldModel>(Field(RoamFormFieldType.Date));
            date.DateValue = new DateTime(2024, 3, 15);
            date.Save();
            // Dates are stored as yyyyMMdd: 15 March 2024 becomes 20240315.
            Assert.Equal("20240315", Stored(date));

            // A device whose calendar is the Thai Buddhist one still stores the Gregorian year.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                date.DateValue = new DateTime(2024, 3, 16);
                date.Save();
                Assert.Equal("20240316", Stored(date));
            }
            finally
            {
                // The culture is restored in finally so later tests run in the culture they
                // started with.
                CultureInfo.CurrentCulture = culture;
            }

            var time = Model<TimeFieldModel>(Field(RoamFormFieldType.Time));
            time.TimeValue = new TimeSpan(14, 5, 0);
            time.Save();
            // Times are stored as HHmm: 14:05 becomes 1405.
            Assert.Equal("1405", Stored(time));
        }

        [Fact]
        public void LookupsStoreTheChosenValues()
        {
            var lookupId = Guid.NewGuid().ToString();
            // Labels are the values in upper case, so the display value can be told apart from the
            // stored value.
            Repository.InsertOrReplace(new AlvovexLookup { UniqueId = lookupId, Name = "Condition" });
            foreach (var (value, order) in new[] { ("good", 1), ("poor", 2), ("bad", 3) })
            {
                Repository.InsertOrReplace(new AlvovexLookupValue { Id = Guid.NewGuid().ToString(), LookupId = lookupId, Value = value, Label = value.ToUpper(), OrderNo = order });
            }

            var lookup = Model<LookupFieldModel>(Field(RoamFormFieldType.Lookup, lookupId));
            lookup.SelectedValue = lookup.LookupValues.Single(v => v.Value == "poor");
            lookup.Save();
            Assert.Equal("poor", Stored(lookup));
            // The record stores the value, while the form shows its label.
            Assert.Equal("POOR", lookup.FormDisplayValue);

            var multiLookup = Model<MultiLookupFieldModel>(Field(RoamFormFieldType.MultiLookup, lookupId));
            multiLookup.ToggleValue(multiLookup.LookupValues.Single(v => v.Value == "bad"));
            multiLookup.ToggleValue(multiLookup.LookupValues.Single(v => v.Value == "good"));
            multiLookup.Save();
            // Values toggled as bad then good are stored in that order, each between bars and
            // joined with a semicolon: |bad|;|good|.
            Assert.Equal("|bad|;|good|", Stored(multiLookup));
            // The display follows OrderNo instead: good (1) before bad (3) gives GOOD, BAD.
            Assert.Equal("GOOD, BAD", multiLookup.FormDisplayValue);
        }

        [Fact]
        public void MatrixStoresTheResultOfRowAndColumn()
        {
            var matrixId = Guid.NewGuid().ToString();
            var column = new AlvovexMatrixAxis { UniqueId = Guid.NewGuid().ToString(), MatrixId = matrixId, Name = "Likelihood", OrderNo = 0 };
            var row = new AlvovexMatrixAxis { UniqueId = Guid.NewGuid().ToString(), MatrixId = matrixId, Name = "Impact", OrderNo = 1 };
            Repository.InsertOrReplace(column);
            Repository.InsertOrReplace(row);
            // Values start with the matrix id so they stay unique among rows of other tests in the
            // shared database.
            Repository.InsertOrReplace(new AlvovexMatrixValue { Value = matrixId + "c1", Label = "Likely", MatrixAxisId = column.UniqueId });
            Repository.InsertOrReplace(new AlvovexMatrixValue { Value = matrixId + "r1", Label = "Severe", MatrixAxisId = row.UniqueId });
            // The result row maps the column value and row value pair to the stored value "high"
            // with label High.
            Repository.InsertOrReplace(new AlvovexMatrixResult { Value = matrixId + "high", Label = "High", ColumnValue = matrixId + "c1", RowValue = matrixId + "r1" });

            var matrix = Model<MatrixFieldModel>(Field(RoamFormFieldType.Matrix, matrixId));
            matrix.SelectedColumnValue = matrix.ColumnValues.Single();
            matrix.SelectedRowValue = matrix.RowValues.Single();
            matrix.Save();
            Assert.Equal(matrixId + "high", Stored(matrix));
            Assert.Equal("High", matrix.FormDisplayValue);
        }

        [Fact]
        public async Task LocationWritesItsComponentFields()
        {
            // The location model is expected to take its position from ROAM_POSITION, here
            // -33.8688,151.2093.
            Environment.SetEnvironmentVariable("ROAM_POSITION", "-33.8688,151.2093");
            var location = Field(RoamFormFieldType.Location);
            // The latitude and longitude fields point at the location field through their
            // reference, which ties them to it.
            var latitude = Field(RoamFormFieldType.LocationLatitude, location.UniqueId);
            var longitude = Field(RoamFormFieldType.LocationLongitude, location.UniqueId);
            var record = Repository.NewRecord(_form, null);

            var model = Model<LocationFieldModel>(location, record);
            // Tapping is asynchronous, so Run waits until the command can execute again.
            await Run(model.TappedCommand);

            // The location field itself stores 1, while its component fields get the two
            // coordinates.
            Assert.Equal("1", Stored(model));
            Assert.Equal("-33.8688", Repository.GetRecordValue(record, latitude).Value);
            Assert.Equal("151.2093", Repository.GetRecordValue(record, longitude).Value);
        }

        [Fact]
        public void RequiredFieldsAreInvalidUntilFilledAndDisplayTextStoresNothing()
        {
            var text = Model<TextFieldModel>(Field(RoamFormFieldType.Text, required: true));
            Assert.True(text.IsInvalid);
            // A required empty field is invalid from the start, but is not shown as invalid until
            // errors are asked to be displayed.
            Assert.False(text.ShouldDisplayAsInvalid);

            text.UpdateValidationStateAndDisplayErrors(true);
            Assert.True(text.ShouldDisplayAsInvalid);
            Assert.Equal(AppResources.RequiredField, text.ValidationMessage);

            text.TextValue = "done";
            text.Save();
            Assert.True(text.IsValid);

            var header = Model<DisplayTextFieldModel>(Field(RoamFormFieldType.Header));
            header.Save();
            // A header has no value of its own, so saving it stores null.
            Assert.Null(Stored(header));
        }

        [Fact]
        public void ServerMessagesComeBackOntoTheirFieldUntilItIsChanged()
        {
            var text = Model<TextFieldModel>(Field(RoamFormFieldType.Text));
            // Server errors are matched on the record's TorbetecId and the field id, so the second
            // error, for another field id, must not reach this field.
            var torbetecId = text.RecordValue.Record.TorbetecId;
            text.SetServerValidationMessages(new[]
            {
                new AlvovexRecordValidationError { TorbetecId = torbetecId, FieldId = text.RecordValue.FieldId, Message = "Too short." },
                new AlvovexRecordValidationError { TorbetecId = torbetecId, FieldId = "other", Message = "Other field." }
            });
            text.UpdateValidationStateAndDisplayErrors(true);
            Assert.True(text.ShouldDisplayAsInvalid);
            Assert.Equal("Too short.", text.ValidationMessage);

            text.TextValue = "A longer title";
            text.Save();
            // Once the value changes and is saved, the server message no longer makes the field
            // invalid.
            Assert.True(text.IsValid);
        }
    }
}
