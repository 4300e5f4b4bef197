/*
 * Numeric field type codes. Negative codes run from -16 to -10 and from -3 to -1, with -9 to -4
 * unused, and positive codes run from 1 to 27. BmsFldNone is 0, so default(BmsFormFieldType) is
 * BmsFldNone. Casting an unlisted integer such as -5 still yields a value, just one with no named
 * member.
 */
namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public enum BmsFormFieldType
    {
        BmsFldMultiNegation = -16,
        BmsFldNegation = -15,
        BmsFldRequired = -14,
        BmsFldCoditionalRequired = -13,
        BmsFldCompMultiLookup = -12,
        BmsFldCompSngLookup = -11,
        BmsFldMultiCompType = -10,
        BmsFldSystemBoolean = -1,
        BmsFldSystemBlobObject = -2,
        BmsFldSystemMemo = -3,
        BmsFldNone = 0,
        BmsFldString = 1,
        BmsFldMemo = 2,
        BmsFldInteger = 3,
        BmsFldFloat = 4,
        BmsFldCurrency = 5,
        BmsFldLookup = 6,
        BmsFldExtLookup = 7,
        BmsFldMultiLookup = 8,
        BmsFldDate = 9,
        BmsFldTime = 10,
        BmsFldQuestion = 11,
        BmsFldImage = 12,
        BmsFldFile = 13,
        BmsFldMatrix = 14,
        BmsFldParentChildLookup = 15,
        BmsFldDocMarker = 16,
        BmsFldAutoInteger = 17,
        BmsFldAutoString = 18,
        BmsFldDateTime = 19,
        BmsFldAggregrate = 20,
        BmsFldLongText = 21,
        BmsFldCalculated = 22,
        BmsFldFileStoredInDb = 23,
        BmsFldLocation = 24,
        BmsFldQuestionnaire = 25,
        BmsFldWalkthrough = 26,
        BmsFldRichLink = 27,
    }
}
