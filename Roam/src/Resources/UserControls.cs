namespace Roam.Resources
{
    /// <summary>
    /// Icon sizes of the field controls.
    /// </summary>
    public static class UserControls
    {
        public const int Attachment = 22;
    }
}
