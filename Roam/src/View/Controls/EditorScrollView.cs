using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A scroll view around an editor, for platforms whose editor does not scroll its own text.
    /// </summary>
    public class EditorScrollView : ScrollView
    {
        public EditorScrollView(Editor editor)
        {
            Content = editor;
        }
    }
}
