/*
 * Extends a transient record with links that tie questions, found by section and question index,
 * to related fields.
 */
using Autofac.Core;
using Roam.Data.Model.Templates;
using Roam.RestApi.DataTransferObjects;
using System.Collections.Generic;

namespace Roam.Data.Model
{
    public class TransientQuestionnaireRecord: TransientRecord
    {
        /// <summary>
        /// OnPropertyChanged is raised only when object.Equals reports a different collection.
        /// Adding or removing items in the collection raises nothing.
        /// </summary>
        public ICollection<QuestionnaireLink> QuestionnaireLinks { get => questionnaireLinks; set { if (Equals(QuestionnaireLinks, value)) return;questionnaireLinks = value;OnPropertyChanged(nameof(QuestionnaireLinks)); } }
        private ICollection<QuestionnaireLink> questionnaireLinks = new List<QuestionnaireLink>();
    }

    public class QuestionnaireLink
    {
        public string RelatedFieldId { get; set; }

        public int SectionIndex { get; set; }

        public int QuestionIndex { get; set; }

    }
}
