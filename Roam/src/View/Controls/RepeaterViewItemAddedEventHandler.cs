/*
 * The handler signature for events that carry RepeaterViewItemAddedEventArgs.
 */
namespace Roam.View.Controls
{
    public delegate void RepeaterViewItemAddedEventHandler(object sender, RepeaterViewItemAddedEventArgs args);
}
