/*
 * Routes to whichever platform effect is registered under the matching qualified name.
 */
using Xamarin.Forms;

namespace Roam.Effects
{
    public class DisableScrollBounceEffect : RoutingEffect
    {
        public DisableScrollBounceEffect() : base("SELDATIX.DisableScrollBounceEffect")
        {
        }
    }
}
