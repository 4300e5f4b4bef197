/*
 * Adds walkthrough data to a questionnaire section for AlvovexWalkthroughTemplate. The details
 * text and the photo list are read from the section JSON, and the caller supplies the
 * HasNextSection flag.
 */
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Roam.Data.Model;
using Roam.Services;
using Roam.View.Pages.Fields.TemplateBased;

namespace Roam.View.Pages.Questions
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class WalkthroughSectionModel : QuestionnaireSectionModel<AlvovexWalkthroughTemplate>
    {
        bool _hasNextSection;
        
        public string Details => (string) SectionData?["details"];

        /// <summary>
        /// A missing "photos" key gives a new empty array that is not stored in the section data.
        /// </summary>
        public JArray Photos => (JArray) (SectionData?["photos"] ?? new JArray());

        public bool HasNextSection
        {
            get => _hasNextSection;
            set
            {
                if (_hasNextSection == value)
                {
                    return;
                }

                _hasNextSection = value;
                OnPropertyChanged();
            }
        }

        public WalkthroughSectionModel(JToken sectionData, bool isEditable, QuestionnaireFieldModel<AlvovexWalkthroughTemplate> fieldModel, int index, bool hasNextSection, INavigationService navigationService = null)
            : base(sectionData, isEditable, fieldModel, index, navigationService)
        {
            // Assigned through the property after the base constructor has built the questions; a
            // change event fires only when the value is true.
            HasNextSection = hasNextSection;
        }
    }
}
