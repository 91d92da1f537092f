/*
 * Compiled XAML view exposing a bindable sort-order command that a parent binds and the view's
 * markup invokes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortOrderView : ContentView
    {
        public SortOrderView()
        {
            InitializeComponent();

            // Only the inner content binds to this, so markup can reach ChangeSortOrderCommand
            // while the view keeps its parent-inherited BindingContext.
            this.Content.BindingContext = this;
        }

        #region ChangeSortOrderCommand
        public System.Windows.Input.ICommand ChangeSortOrderCommand
        {
            get => (System.Windows.Input.ICommand)this.GetValue(ChangeSortOrderCommandProperty);
            set => this.SetValue(ChangeSortOrderCommandProperty, value);
        }
        public static readonly BindableProperty ChangeSortOrderCommandProperty = BindableProperty.Create("ChangeSortOrderCommand", typeof(System.Windows.Input.ICommand), typeof(SortOrderView));
        #endregion
    }
}
