/*
 * Lists the kinds of form field the app handles, each with a fixed integer value; values 1 to 28
 * run without gaps, and one name reuses another's value.
 */
namespace Roam.Data.Model
{
    /// <summary>
    /// Values are stored with form fields; -1 marks types the app cannot show.
    /// </summary>
    public enum RoamFormFieldType
    {
        Unsupported = -1,
        Text = 1,
        Memo = 2,
        Date = 3,
        Time = 4,
        Lookup = 5,
        MultiLookup = 6,
        ComponentLookup = 7,
        MultiComponentLookup = 8,
        Matrix = 9,
        AutoNumber = 10,
        Files = 11,
        Integer = 12,
        Decimal = 13,
        Subform = 14,
        Location = 15,
        LocationLatitude = 16,
        LocationLongitude = 17,
        LocationAddress = 18,
        Questionnaire = 19,
        QuestionnaireTemplatePicker = 20,
        Header = 21,
        Note = 22,
        File = 23,
        Signature = 24,
        LocationMapData = 25,
        Walkthrough = 26,
        WalkthroughTemplatePicker = 27,
        RichLink = 28,
        /// <summary>
        /// Shares value 8 with MultiComponentLookup, so comparisons cannot tell the two apart and a
        /// switch cannot have a case for each.
        /// </summary>
        ComponentLivePicker = MultiComponentLookup,
    }
}
