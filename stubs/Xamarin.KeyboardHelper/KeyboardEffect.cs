// Stand-in for Xamarin.KeyboardHelper (not served here): the EnableKeyboard attached property and
// the effect that carries it to the platform, which shows or hides the soft keyboard by it.
using Xamarin.Forms;

namespace Xamarin.KeyboardHelper
{
    public static class KeyboardEffect
    {
        public static readonly BindableProperty EnableKeyboardProperty = BindableProperty.CreateAttached("EnableKeyboard", typeof(bool), typeof(KeyboardEffect), true);

        public static bool GetEnableKeyboard(BindableObject view) => (bool)view.GetValue(EnableKeyboardProperty);

        public static void SetEnableKeyboard(BindableObject view, bool value) => view.SetValue(EnableKeyboardProperty, value);
    }

    public class KeyboardEnableEffect : RoutingEffect
    {
        public KeyboardEnableEffect() : base("Xamarin.KeyboardHelper.KeyboardEnableEffect")
        {
        }
    }
}
