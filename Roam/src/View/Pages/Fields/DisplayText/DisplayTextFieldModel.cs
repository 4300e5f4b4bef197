/*
 * Backs display-only text that holds no value: display and database values are always null, and
 * clearing it does nothing.
 */
using Roam.Data.Model;
using Roam.Services;

namespace Roam.View.Pages.Fields.DisplayText
{
    public class DisplayTextFieldModel : BaseFieldModel
    {
        public DisplayTextFieldModel(AlvovexRecordValue recordValue) : base(recordValue, null, 22)
        {
        }

        public override void SetModelValueToEmpty()
        {
        }

        public override string GetDisplayValue()
        {
            return null;
        }

        public override string GetDatabaseValue()
        {
            return null;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }
    }
}
