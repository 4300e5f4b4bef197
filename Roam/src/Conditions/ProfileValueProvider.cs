/*
 * Delegate mapping a profile field name to a string value; IRepository.GetProfileValue matches it.
 */
namespace Roam.Conditions
{
    public delegate string ProfileValueProvider(string profileField);
}
