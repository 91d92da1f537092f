/*
 * Android renderer for the BarcodeEntry control that lets the field take focus while keeping the
 * soft keyboard from opening. When the native EditText is set up, the activity window is switched
 * to pan mode, the field requests focus and keyboard-on-focus is turned off. Focus requests from
 * Forms are then carried out on the native control directly, and that setting is reapplied each
 * time.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Graphics;
using System;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Xamarin.Essentials;
using Pelsalio.Logistics.Apps.PickUp.Controls;
using Rect = Android.Graphics.Rect;

[assembly: ExportRenderer(typeof(BarcodeEntry), typeof(Pelsalio.Logistics.Apps.PickUp.Droid.Renderers.BarcodeEntryRenderer))]

namespace Pelsalio.Logistics.Apps.PickUp.Droid.Renderers
{
    public class BarcodeEntryRenderer : EntryRenderer
    {
        public BarcodeEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            // Reports the request as handled; base is not called, so only the calls below move
            // focus.
            e.Result = true;

            if (e.Focus)
            {
                Control?.RequestFocus();
            }
            else
            {
                Control?.ClearFocus();
            }

            // Reapplied after every request so the keyboard stays closed when focus returns.
            Control.ShowSoftInputOnFocus = false;
        }

        protected override void OnFocusChanged(bool gainFocus, [global::Android.Runtime.GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            var window = Xamarin.Essentials.Platform.CurrentActivity.Window;
            // This changes the whole current activity window, not just this field.
            window.SetSoftInputMode(SoftInput.AdjustPan);

            Control.RequestFocus();

            // Runs only when the renderer is first attached, not when its element is replaced.
            if (e.OldElement == null && Control != null)
            {
                EditText editText = Control;
                editText.ShowSoftInputOnFocus = false;
            }
        }

        private void OnPropertyChanging(object sender, PropertyChangingEventArgs propertyChangingEventArgs)
        {
            if (propertyChangingEventArgs.PropertyName == nameof(Entry.Text))
            {
                try
                {
                    Control.ShowSoftInputOnFocus = false;
                    InputMethodManager manager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                    manager.HideSoftInputFromWindow(Control.WindowToken, 0);
                }
                catch (Exception)
                {
                    // ignored - not much we can do if this fails...
                }
            }
        }
    }
}
