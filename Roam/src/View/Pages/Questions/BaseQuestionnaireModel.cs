/*
 * Base for questionnaire models that lets derived classes raise PropertyChanged, with the caller's
 * member name filled in when no name is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Roam.View.Pages.Questions
{
    public abstract class BaseQuestionnaireModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
