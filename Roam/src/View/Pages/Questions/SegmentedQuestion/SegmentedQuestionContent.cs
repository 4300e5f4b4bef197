/*
 * Builds a question's input as a segmented control. Its items come from the model's Segments, each
 * labelled by its DisplayLabel, and the chosen item is bound to SelectedSegment, whose setter
 * records the answer. The control accepts input only while IsEditable is true, and the finished
 * control goes to the base content through SetQuestionView.
 */
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.View.Controls;
using Roam.View.Cells;
using Roam.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Roam.View.Pages.Questions.SegmentedQuestion
{
    public class SegmentedQuestionContent<TDataModel> : BaseQuestionContent<TDataModel> where TDataModel : TemplateBasedDataModel, new()
    {
        public SegmentedQuestionContent()
        {
            var questionSegmentedControl = new CustomSegmentedControl
            {
                ItemDisplayBinding = new Binding(nameof(QuestionAnswer.DisplayLabel))
            }
                .Bind(VisualElement.IsEnabledProperty, nameof(SegmentedQuestionModel<TDataModel>.IsEditable))
                .Bind(CustomSegmentedControl.SelectedItemProperty, nameof(SegmentedQuestionModel<TDataModel>.SelectedSegment))
                .Bind(CustomSegmentedControl.ItemsSourceProperty, nameof(SegmentedQuestionModel<TDataModel>.Segments));
            
            SetQuestionView(questionSegmentedControl);
        }
    }
}
