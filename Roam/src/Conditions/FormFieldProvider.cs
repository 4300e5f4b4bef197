/*
 * Delegate resolving a field identifier to a form field; IRepository.GetFormField has this shape.
 */
using Roam.Data.Model;

namespace Roam.Conditions
{
    public delegate AlvovexFormField FormFieldProvider(string fieldIdentifier);
}
