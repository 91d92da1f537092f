using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Controls
{
    /// <summary>
    /// Shown in place of a list that has no items.
    /// </summary>
    public class EmptyView : ContentView
    {
        public EmptyView()
        {
            var text = new Label { Margin = new Thickness(20), HorizontalTextAlignment = TextAlignment.Center };
            text.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "NoAssignmentsText" }).ProvideValue(null));
            Content = text;
        }
    }
}
