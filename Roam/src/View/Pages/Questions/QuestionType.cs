/*
 * Question kinds, with Unknown first so that it takes the default value 0.
 */
namespace Roam.View.Pages.Questions
{
    public enum QuestionType
    {
        Unknown,
        Dropdown,
        Radio,
        Checkbox,
        Text,
        Number,
        Date,
        Label,
    }
}
