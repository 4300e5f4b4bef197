/*
 * Binds the generic template field model and page to AlvovexWalkthroughTemplate, which supplies
 * the list of choices.
 */
using Autofac;
using Roam.Data.Model;
using Roam.View.Controls;
using Roam.ValueConverters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Roam.Utils;
using Roam.Data.Model.Templates;
using Roam.View.Pages.Fields;

namespace Roam.View.Pages.Fields.TemplateBasedTemplate
{
    public class WalkthroughTemplateFieldModel : TemplateBasedTemplateFieldModel<AlvovexWalkthroughTemplate>
    {
        public WalkthroughTemplateFieldModel(AlvovexRecordValue value) : base(value)
        {
        }
    }

    public class WalkthroughTemplateFieldPage : TemplateBasedTemplateFieldPage<WalkthroughTemplateFieldModel, AlvovexWalkthroughTemplate>
    {
        public WalkthroughTemplateFieldPage(string formName, AlvovexRecordValue value,bool isElementEditable) : base(formName,value,isElementEditable)
        {
            // Set in the constructor so the names exist before the list's bindings are created,
            // and written with nameof so they follow property renames.
            DataModelTemplateNameProp = nameof(AlvovexWalkthroughTemplate.Name);
            DataModelTemplateIDProp = nameof(AlvovexWalkthroughTemplate.UniqueId);
            FieldModelTemplateTemplatesProp = nameof(WalkthroughTemplateFieldModel.Templates);
        }
    }
}
