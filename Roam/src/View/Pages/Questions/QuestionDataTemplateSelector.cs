/*
 * Picks the content view for each question in a templated list by looking up the item's exact
 * runtime model type. Each of the six concrete question models maps to its matching content view.
 */
using System;
using System.Collections.Generic;
using Roam.Data.Model.Templates;
using Roam.Utils;
using Roam.View.Pages.Questions.DateQuestion;
using Roam.View.Pages.Questions.LabelQuestion;
using Roam.View.Pages.Questions.LookupQuestion;
using Roam.View.Pages.Questions.NumberQuestion;
using Roam.View.Pages.Questions.SegmentedQuestion;
using Roam.View.Pages.Questions.TextQuestion;
using Xamarin.Forms;

namespace Roam.View.Pages.Questions
{
    public class QuestionDataTemplateSelector<TDataModel> : DataTemplateSelector where TDataModel : TemplateBasedDataModel, new()
    {
        /// <summary>
        /// Being a static field of a generic class, one dictionary exists per TDataModel; the
        /// templates are created once and shared by all selectors for that type.
        /// </summary>
        private static readonly Dictionary<Type, DataTemplate> DataTemplates = new Dictionary<Type, DataTemplate>
        {
            {typeof(SegmentedQuestionModel<TDataModel>), new DataTemplate(typeof(SegmentedQuestionContent<TDataModel>))},
            {typeof(LookupQuestionModel<TDataModel>), new DataTemplate(typeof(LookupQuestionContent<TDataModel>))},
            {typeof(NumberQuestionModel<TDataModel>), new DataTemplate(typeof(NumberQuestionContent<TDataModel>))},
            {typeof(DateQuestionModel<TDataModel>), new DataTemplate(typeof(DateQuestionContent<TDataModel>))},
            {typeof(LabelQuestionModel<TDataModel>), new DataTemplate(typeof(LabelQuestionContent<TDataModel>))},
            {typeof(TextQuestionModel<TDataModel>), new DataTemplate(typeof(TextQuestionContent<TDataModel>))}
        };

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Subclasses of the listed types do not match, and an unlisted type yields null.
            return DataTemplates.GetValueOrDefault(item.GetType());
        }
    }
}
