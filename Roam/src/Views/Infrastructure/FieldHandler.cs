/*
 * Chooses a field model for a record value from its field's type and wraps the result in a
 * FieldHandler. For runs CreateFieldModel and passes the model to the private constructor, so For
 * is the only way to get a handler. The model is fixed once the handler exists. Several field
 * types share one model, and any type without its own case gets DefaultFieldModel, so every value
 * gets a model.
 */
using Roam.Data.Model;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Attachments;
using Roam.View.Pages.Fields.Date;
using Roam.View.Pages.Fields.Default;
using Roam.View.Pages.Fields.DisplayText;
using Roam.View.Pages.Fields.File;
using Roam.View.Pages.Fields.Location;
using Roam.View.Pages.Fields.Lookup;
using Roam.View.Pages.Fields.Matrix;
using Roam.View.Pages.Fields.MultiLookup;
using Roam.View.Pages.Fields.Number;
using Roam.View.Pages.Fields.Signature;
using Roam.View.Pages.Fields.Subform;
using Roam.View.Pages.Fields.TemplateBased;
using Roam.View.Pages.Fields.TemplateBasedTemplate;
using Roam.View.Pages.Fields.Text;
using Roam.View.Pages.Fields.Time;

namespace Roam.Views.Infrastructure
{
    /// <summary>
    /// Holds the field model of a record value, chosen by the field's type. Types without a model
    /// of their own get the default one, which shows the stored value as it is.
    /// </summary>
    public class FieldHandler
    {
        public BaseFieldModel FieldModel { get; }

        /// <summary>
        /// The constructor is private, so code outside the class cannot pair a handler with a model
        /// that its field type would not select.
        /// </summary>
        private FieldHandler(BaseFieldModel fieldModel)
        {
            FieldModel = fieldModel;
        }

        public static FieldHandler For(AlvovexRecordValue recordValue)
        {
            return new FieldHandler(CreateFieldModel(recordValue));
        }

        private static BaseFieldModel CreateFieldModel(AlvovexRecordValue recordValue)
        {
            // A null recordValue or a null Field throws a NullReferenceException here, before any
            // model is made.
            switch (recordValue.Field.FieldType)
            {
                // Text and Memo share TextFieldModel, so both single-line and memo values go
                // through the same model.
                case RoamFormFieldType.Text:
                case RoamFormFieldType.Memo:
                    return new TextFieldModel(recordValue);
                case RoamFormFieldType.Date:
                    return new DateFieldModel(recordValue);
                case RoamFormFieldType.Time:
                    return new TimeFieldModel(recordValue);
                case RoamFormFieldType.Integer:
                case RoamFormFieldType.Decimal:
                    return new NumberFieldModel(recordValue);
                case RoamFormFieldType.Lookup:
                    return new LookupFieldModel(recordValue);
                case RoamFormFieldType.MultiLookup:
                // MultiLookup and both component lookup types share MultiLookupFieldModel, while a
                // plain Lookup gets LookupFieldModel of its own.
                case RoamFormFieldType.ComponentLookup:
                case RoamFormFieldType.MultiComponentLookup:
                    return new MultiLookupFieldModel(recordValue);
                case RoamFormFieldType.Matrix:
                    return new MatrixFieldModel(recordValue);
                // Files, the plural type, maps to AttachmentsFieldModel, while File, the singular
                // type below, maps to FileFieldModel.
                case RoamFormFieldType.Files:
                    return new AttachmentsFieldModel(recordValue);
                case RoamFormFieldType.File:
                    return new FileFieldModel(recordValue);
                case RoamFormFieldType.Signature:
                    return new SignatureFieldModel(recordValue);
                case RoamFormFieldType.Subform:
                    return new SubformFieldModel(recordValue);
                case RoamFormFieldType.Location:
                    return new LocationFieldModel(recordValue);
                case RoamFormFieldType.Questionnaire:
                    // Questionnaire uses the generic QuestionnaireFieldModel closed over
                    // AlvovexQuestionnaireTemplate, while Walkthrough has a class of its own.
                    return new QuestionnaireFieldModel<AlvovexQuestionnaireTemplate>(recordValue);
                case RoamFormFieldType.Walkthrough:
                    return new WalkthroughFieldModel(recordValue);
                // Both picker types get template field models, which are kept separate from the
                // questionnaire and walkthrough models above them.
                case RoamFormFieldType.QuestionnaireTemplatePicker:
                    return new QuestionnaireTemplateFieldModel(recordValue);
                case RoamFormFieldType.WalkthroughTemplatePicker:
                    return new WalkthroughTemplateFieldModel(recordValue);
                // Header and Note share DisplayTextFieldModel, so both kinds of field are shown as
                // text.
                case RoamFormFieldType.Header:
                case RoamFormFieldType.Note:
                    return new DisplayTextFieldModel(recordValue);
                // Any type not listed, including enum values added later, falls through to
                // DefaultFieldModel without an error.
                default:
                    return new DefaultFieldModel(recordValue);
            }
        }
    }
}
