/*
 * Numeric input type codes from 1 to 33 with gaps at 4, 12, 18 and 31 onward past 33. No member is
 * 0, so default(BmsFormInputType) has no name, and Enum.IsDefined returns false for 0, 4, 12 and
 * 18.
 */
namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public enum BmsFormInputType
    {
        BmsInputTextBox = 1,
        BmsInputCheckBox = 2,
        BmsInputRadio = 3,
        BmsInputSingleLookup = 5,
        BmsInputMultiLookup = 6,
        BmsInputSingleComponent = 7,
        BmsInputMultiComponent = 8,
        BmsInputSingleSelect = 9,
        BmsInputMultiSelect = 10,
        BmsInputAutoNumber = 11,
        BmsInputMatrix = 13,
        BmsInputMemo = 14,
        BmsInputHidden = 15,
        BmsInputCreateRelated = 16,
        BmsInputTime = 17,
        BmsInputSimpleDate = 19,
        BmsInputAdvCr = 20,
        BmsInputFile = 21,
        BmsInputMultiLookupToList = 22,
        BmsInputParentChildComp = 23,
        BmsInputSinglePcl = 24,
        BmsInputMultiPcl = 25,
        BmsInputMultiCompToList = 26,
        BmsInputMultiPclToList = 27,
        BmsInputSinglePccTree = 28,
        BmsInputHiddenMemo = 29,
        BmsInputSearchLookup = 30,
        BmsInputLocation = 31,
        BmsInputQuestionnaire = 32,
        BmsInputSignature = 33
    }
}
