// Stand-in for Xamarin.CommunityToolkit (not served here): LayoutState, the StateLayout attached
// properties, StateView and TabViewItem.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum LayoutState
    {
        None,
        /// <summary>
        /// Only None and Loading exist in this stub, while the toolkit's LayoutState also has
        /// Saving, Success, Error, Empty and Custom.
        /// </summary>
        Loading
    }

    /// <summary>
    /// What a layout shows in place of its children while its state is StateKey.
    /// </summary>
    public class StateView
    {
        public LayoutState StateKey { get; set; }

        /// <summary>
        /// Show in this stub always builds the shown view from Template, whereas in the toolkit
        /// StateView is itself a ContentView that can show its own Content.
        /// </summary>
        public DataTemplate Template { get; set; }

        public int RepeatCount { get; set; } = 1;
    }

    /// <summary>
    /// While CurrentState has a StateView, the layout shows that view's template RepeatCount times
    /// in place of its children; they come back when the state has none (None).
    /// </summary>
    public static class StateLayout
    {
        public static readonly BindableProperty CurrentStateProperty = BindableProperty.CreateAttached(
            "CurrentState", typeof(LayoutState), typeof(StateLayout), LayoutState.None,
            propertyChanged: (b, o, n) => Show((Layout<View>)b, (LayoutState)n));

        /// <summary>
        /// Nothing in this stub reads this value, so state changes are never animated, unlike the
        /// toolkit, which animates them while it is true.
        /// </summary>
        public static readonly BindableProperty AnimateStateChangesProperty = BindableProperty.CreateAttached(
            "AnimateStateChanges", typeof(bool), typeof(StateLayout), true);

        public static readonly BindableProperty StateViewsProperty = BindableProperty.CreateAttached(
            "StateViews", typeof(IList<StateView>), typeof(StateLayout), null,
            defaultValueCreator: b => new List<StateView>());

        static readonly BindableProperty ChildrenProperty = BindableProperty.CreateAttached(
            "Children", typeof(List<View>), typeof(StateLayout), null);

        public static LayoutState GetCurrentState(BindableObject b) => (LayoutState)b.GetValue(CurrentStateProperty);

        public static void SetCurrentState(BindableObject b, LayoutState value) => b.SetValue(CurrentStateProperty, value);

        public static bool GetAnimateStateChanges(BindableObject b) => (bool)b.GetValue(AnimateStateChangesProperty);

        public static void SetAnimateStateChanges(BindableObject b, bool value) => b.SetValue(AnimateStateChangesProperty, value);

        public static IList<StateView> GetStateViews(BindableObject b) => (IList<StateView>)b.GetValue(StateViewsProperty);

        static void Show(Layout<View> layout, LayoutState state)
        {
            var stateView = state == LayoutState.None ? null : GetStateViews(layout).FirstOrDefault(v => v.StateKey == state);
            var children = (List<View>)layout.GetValue(ChildrenProperty);
            if (children == null)
            {
                if (stateView == null)
                    return;
                children = layout.Children.ToList();
                layout.SetValue(ChildrenProperty, children);
            }

            layout.Children.Clear();
            if (stateView == null)
            {
                foreach (var child in children)
                    layout.Children.Add(child);
                layout.ClearValue(ChildrenProperty);
                return;
            }

            for (var i = 0; i < stateView.RepeatCount; i++)
                layout.Children.Add((View)stateView.Template.CreateContent());
        }
    }

    /// <summary>
    /// Only the properties the app's TabViewItem style sets.
    /// </summary>
    public class TabViewItem : View
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default);
        public static readonly BindableProperty TextColorSelectedProperty = BindableProperty.Create(nameof(TextColorSelected), typeof(Color), typeof(TabViewItem), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewItem), 14d);
        public static readonly BindableProperty FontSizeSelectedProperty = BindableProperty.Create(nameof(FontSizeSelected), typeof(double), typeof(TabViewItem), 14d);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(TabViewItem));

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public Color TextColorSelected { get => (Color)GetValue(TextColorSelectedProperty); set => SetValue(TextColorSelectedProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public double FontSizeSelected { get => (double)GetValue(FontSizeSelectedProperty); set => SetValue(FontSizeSelectedProperty, value); }

        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
    }
}
