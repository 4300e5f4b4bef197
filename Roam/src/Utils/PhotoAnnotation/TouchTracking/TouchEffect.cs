using Xamarin.Forms;

namespace Roam.Utils.PhotoAnnotation.TouchTracking
{
    /// <summary>
    /// Reports the touches on the element it is attached to. The platform effect calls OnTouchAction;
    /// with Capture set, a finger keeps reporting to this element after it leaves it.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect()
            : base("SELDATIX.TouchEffect")
        {
        }

        public bool Capture { get; set; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
