// Stand-in for Xamarin.CommunityToolkit (not served here): LifecycleEffect.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Tells when its element has been loaded. The platform calls RaiseLoaded when it first shows
    /// the element.
    /// </summary>
    public class LifecycleEffect : RoutingEffect
    {
        public LifecycleEffect() : base("Xamarin.CommunityToolkit.LifecycleEffect")
        {
        }

        public event EventHandler Loaded;

        public void RaiseLoaded(VisualElement element) => Loaded?.Invoke(element, EventArgs.Empty);
    }
}
