using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// An editor with a placeholder that grows with its text. Unless IsMultiline is set, a typed
    /// line break is removed and ends the editing.
    /// </summary>
    public class PlaceholderEditor : Editor
    {
        public PlaceholderEditor()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
            TextChanged += OnTextChanged;
        }

        public bool IsMultiline { get; set; }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsMultiline || e.NewTextValue == null || !e.NewTextValue.Contains("\n"))
                return;

            Text = e.NewTextValue.Replace("\r", string.Empty).Replace("\n", string.Empty);
            Unfocus();
        }
    }
}
