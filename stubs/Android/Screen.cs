// Stand-in for the Android display and touch screen: the text screen of the headless platform. After every
// action it shows the Shell location, the page title and the page's visible elements, numbered where they can
// be acted on, or the pending alert, action sheet or popup (a snack bar shows below the page). Actions come one
// a line (see Help), from standard input (Run) or from tests (Do); Do waits until the main thread is idle before
// it shows the screen again.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A pending alert or action sheet; Screen.Answer or `tap N` picks one of its buttons.</summary>
    public sealed class Dialog
    {
        internal readonly Action<string> Answer;

        internal Dialog(string kind, string title, string message, IEnumerable<string> buttons, string cancel, Action<string> answer)
        {
            Cancel = cancel;
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            Answer = answer;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>The answer when it is dismissed with back.</summary>
        public string Cancel { get; }
    }

    public static class Screen
    {
        const string Help = "actions: type N TEXT | tap N | pick N CHOICE | toggle N | refresh | back | scan CODE | net off | net on | quit";

        static readonly List<Dialog> Dialogs = new();
        static readonly List<Dialog> Snacks = new();
        static readonly List<Page> Popups = new();
        static readonly List<(string verb, string what, Action<string> act)> Actions = new();
        static readonly List<Element> Shown = new();
        static readonly ConditionalWeakTable<Entry, EntryRenderer> Renderers = new();
        static readonly ConditionalWeakTable<Effect, object> Loaded = new();
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new();
        static Page _main;
        static bool _changed, _subscribed;

        /// <summary>How long the main thread must stay quiet to count as idle, and the longest wait for it.</summary>
        public static TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(250);
        public static TimeSpan Cap { get; set; } = TimeSpan.FromSeconds(15);

        /// <summary>The alert or action sheet waiting for an answer, if any.</summary>
        public static Dialog Pending => MainLoop.Invoke(() => Dialogs.FirstOrDefault(), tick: true);

        /// <summary>Starts the main thread if needed, runs <paramref name="launch"/> on it (e.g. the activity's OnCreate) and waits until idle.</summary>
        public static void Start(Action launch)
        {
            MainLoop.Ensure();
            Invoke(() => { launch(); return 0; });
            WaitIdle();
        }

        /// <summary>Runs <paramref name="work"/> on the main thread and returns its result.</summary>
        public static T Invoke<T>(Func<T> work) => MainLoop.Invoke(work);

        /// <summary>The screen as text.</summary>
        public static string Render() => MainLoop.Invoke(Draw, tick: true);

        /// <summary>Performs one action, waits until idle and returns the screen (after a line telling what went wrong, if anything).</summary>
        public static string Do(string action)
        {
            MainLoop.Ensure();
            var error = Invoke(() => Act(action.Trim()));
            WaitIdle();
            return (error == null ? "" : error + "\n") + Render();
        }

        /// <summary>Answers the pending dialog with one of its buttons, waits until idle and returns the screen.</summary>
        public static string Answer(string button)
        {
            Invoke(() => { Reply(Dialogs[0], button); return 0; });
            WaitIdle();
            return Render();
        }

        /// <summary>The number of the first element of the last screen whose description contains <paramref name="text"/>, or 0.</summary>
        public static int Find(string text) => MainLoop.Invoke(() => Actions.FindIndex(a => a.what?.Contains(text, StringComparison.OrdinalIgnoreCase) == true) + 1, tick: true);

        /// <summary>Shows the screen, then performs the actions read from <paramref name="input"/> until `quit` or its end.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Render());
            string line;
            while ((line = input.ReadLine()?.Trim()) != null && line != "quit")
            {
                if (line.Length == 0)
                    continue;
                if (Console.IsInputRedirected)
                    output.WriteLine("> " + line);
                try
                {
                    output.WriteLine(Do(line));
                }
                catch (Exception e)
                {
                    output.WriteLine("? " + e.Message);
                }
            }
        }

        /// <summary>Pumps until the main thread has nothing queued, no timer waits to fire for the first time, no HTTP
        /// call is open, nothing new was shown and it stayed so for Quiet.</summary>
        public static void WaitIdle()
        {
            var end = Environment.TickCount64 + (long)Cap.TotalMilliseconds;
            while (Environment.TickCount64 < end)
            {
                Thread.Sleep(20);
                var (changed, waiting) = MainLoop.Invoke(() => { Draw(); return (_changed, Dialogs.Count + Snacks.Count + Popups.Count > 0); }, tick: true);
                if (changed)
                    MainLoop.Touch();
                else if (MainLoop.IsQuiet(Quiet, waiting))
                    return;
            }
        }

        internal static void Attach(Application application)
        {
            Dialogs.Clear();
            Snacks.Clear();
            Popups.Clear();
            MainLoop.ForgetOperations();
            application.SendStart();
        }

        internal static void SubscribeDialogs()
        {
            if (_subscribed)
                return;
            _subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs, Page.AlertSignalName, (_, a) =>
                Dialogs.Add(new Dialog("alert", a.Title, a.Message, new[] { a.Accept, a.Cancel }, a.Cancel, b => a.SetResult(b != a.Cancel))));
            // Dismissed with back, an action sheet answers null, as Android's does when tapped outside.
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs, Page.ActionSheetSignalName, (_, a) =>
                Dialogs.Add(new Dialog("choose", a.Title, null, new[] { a.Destruction }.Concat(a.Buttons).Concat(new[] { a.Cancel }), null, a.SetResult)));
            MessagingCenter.Subscribe<Page, AlertArguments>(Snacks, "SnackBar", (_, a) =>
                Snacks.Add(new Dialog("snack", null, a.Message, new[] { a.Accept }, null, _ => a.SetResult(true))));
            MessagingCenter.Subscribe<Page, bool>(Popups, "Popup", (p, shown) => { if (shown) Popups.Add(p); else Popups.Remove(p); });
        }

        static string Act(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.FirstOrDefault();
            try
            {
                switch (verb)
                {
                    case "type" or "tap" or "pick" or "toggle" when words.Length > 1 && int.TryParse(words[1], out var n):
                        if (n < 1 || n > Actions.Count || Actions[n - 1].verb != verb)
                            return $"? nothing to {verb} at {n}";
                        Actions[n - 1].act(words.Length > 2 ? words[2] : "");
                        return null;
                    case "refresh":
                        var refresh = Shown.OfType<RefreshView>().FirstOrDefault(r => r.IsEnabled);
                        if (refresh == null)
                            return "? nothing to refresh";
                        ((IElementController)refresh).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
                        return null;
                    case "back" when Dialogs.Count > 0:
                        Reply(Dialogs[0], Dialogs[0].Cancel);
                        return null;
                    case "back":
                        var main = Application.Current.MainPage;
                        var modal = Popups.LastOrDefault() ?? main.Navigation.ModalStack.LastOrDefault();
                        if (modal == null)
                            main.SendBackButtonPressed();
                        else if (!modal.SendBackButtonPressed())
                            main.Navigation.PopModalAsync();
                        return null;
                    case "scan" when words.Length > 1:
                        var camera = Shown.FirstOrDefault(e => e.GetType().Name == "CameraView" && Equals(e.GetType().GetProperty("IsScanning")?.GetValue(e), true));
                        if (camera == null)
                            return "? no camera is scanning";
                        camera.GetType().GetMethod("Detect", new[] { typeof(string) }).Invoke(camera, new object[] { line.Substring(4).Trim() });
                        return null;
                    case "net" when words.Length == 2 && words[1] is "on" or "off":
                        var set = Type.GetType("Xamarin.Essentials.Connectivity, Xamarin.Essentials")?.GetMethod("SetNetworkAccess");
                        if (set == null)
                            return "? no network to switch";
                        set.Invoke(null, new[] { Enum.Parse(set.GetParameters()[0].ParameterType, words[1] == "on" ? "Internet" : "None") });
                        return null;
                    default:
                        return "? " + Help;
                }
            }
            catch (Exception e)
            {
                return "? " + (e is TargetInvocationException ? e.InnerException : e).Message;
            }
        }

        static string Draw()
        {
            Actions.Clear();
            Shown.Clear();
            _changed = false;
            var main = Application.Current?.MainPage;
            if (main == null)
                return "== (nothing shown)";
            if (main != _main)
            {
                _main = main;
                main.IsPlatformEnabled = true;
                main.SendAppearing();
                _changed = true;
            }
            var shell = main as Shell;
            if (shell?.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content && content.Page == null)
            {
                content.GetOrCreateContent();
                _changed = true;
            }
            var page = Popups.LastOrDefault() ?? main.Navigation.ModalStack.LastOrDefault() ?? shell?.CurrentPage ?? main;
            var o = new List<string> { $"== {shell?.CurrentState?.Location?.ToString() ?? page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : " · " + page.Title)}" };
            if (Dialogs.FirstOrDefault() is Dialog dialog)
            {
                o.Add($"{dialog.Kind}: {dialog.Title}".TrimEnd());
                if (!string.IsNullOrEmpty(dialog.Message))
                    o.Add(dialog.Message);
                foreach (var button in dialog.Buttons)
                    o.Add(Number("tap", button, _ => Reply(dialog, button)) + button);
                return string.Join("\n", o);
            }
            Walk(page, o);
            var section = shell?.CurrentItem?.CurrentItem;
            if (section?.CurrentItem is IShellContentController shown && page == shown.Page && Shell.GetTabBarIsVisible(page) && shell.CurrentItem.Items.Count > 1)
                o.Add("tabs: " + string.Join("  ", shell.CurrentItem.Items.Select(s =>
                    Number("tap", s.Title, _ => ((IShellItemController)shell.CurrentItem).ProposeSection(s)) + s.Title + (s == section ? " *" : ""))));
            // A snack bar sits below the page without blocking it, until its action is tapped.
            if (Snacks.FirstOrDefault() is Dialog snack)
                o.Add($"snack: {snack.Message} " + Number("tap", snack.Buttons[0], _ => { Snacks.Remove(snack); snack.Answer(null); }) + snack.Buttons[0]);
            return string.Join("\n", o);
        }

        static void Reply(Dialog dialog, string button)
        {
            Dialogs.Remove(dialog);
            dialog.Answer(button);
        }

        static string Number(string verb, string what, Action<string> act)
        {
            Actions.Add((verb, what, act));
            return $"[{Actions.Count}] ";
        }

        static void Walk(Element e, List<string> o)
        {
            if (e is VisualElement { IsVisible: false })
                return;
            Shown.Add(e);
            Realize(e);
            var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap == null)
            {
                Show(e, o);
                return;
            }
            var at = Actions.Count;
            var number = Number("tap", null, _ => tap.SendTapped((View)e));
            var inner = new List<string>();
            Show(e, inner);
            var text = string.Join(" | ", inner.Where(l => !l.TrimStart().StartsWith("[")));
            if (text.Length == 0)
                text = CommandName(e.BindingContext, tap.Command);
            Actions[at] = (Actions[at].verb, text, Actions[at].act);
            o.Add(number + "tap: " + text);
            o.AddRange(inner.Where(l => l.TrimStart().StartsWith("[")));
        }

        static void Show(Element e, List<string> o)
        {
            switch (e)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text ?? "";
                    // An HTML label shows only its text here, with tags stripped and entities
                    // decoded, whereas Android draws the markup as formatted text.
                    if (label.TextType == TextType.Html)
                        text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
                    // Icon glyphs (the private use area of icon fonts) show nothing readable here.
                    text = Regex.Replace(text, @"[\uE000-\uF8FF]", "").Replace("\r", "").Replace("\n", " ").Trim();
                    if (text.Length > 0)
                        o.Add(text);
                    break;
                case InputView input:
                    var keyboard = input is Entry entry && Renderers.TryGetValue(entry, out var renderer) && !renderer.Control.ShowSoftInputOnFocus ? " (no keyboard)" : "";
                    var shown = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    o.Add(Number("type", input.Placeholder, s => Enabled(input).SetValueFromRenderer(InputView.TextProperty, s))
                        + $"entry \"{input.Placeholder}\" = \"{shown}\"{keyboard}{Disabled(input)}");
                    break;
                case Picker picker:
                    o.Add(Number("pick", picker.Title, s =>
                    {
                        var index = picker.Items.ToList().FindIndex(i => string.Equals(i, s, StringComparison.OrdinalIgnoreCase));
                        if (index < 0)
                            throw new ArgumentException($"no choice \"{s}\"");
                        Enabled(picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                    }) + $"picker \"{picker.Title}\" = \"{(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}\" choices: {string.Join(" | ", picker.Items)}{Disabled(picker)}");
                    break;
                case Switch toggle:
                    o.Add(Number("toggle", "switch", _ => Enabled(toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled))
                        + $"switch {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle)}");
                    break;
                case Button button:
                    var title = string.IsNullOrEmpty(button.Text) ? CommandName(button.BindingContext, button.Command) : button.Text;
                    o.Add(Number("tap", title, _ => ((IButtonController)Enabled(button)).SendClicked()) + $"button \"{title}\"{Disabled(button)}");
                    break;
                case ImageButton image:
                    var name = CommandName(image.BindingContext, image.Command);
                    o.Add(Number("tap", name, _ => ((IButtonController)Enabled(image)).SendClicked()) + $"button ({(name == "" ? "icon" : name)}){Disabled(image)}");
                    break;
                case SwipeView swipe:
                    if (swipe.Content != null)
                        Walk(swipe.Content, o);
                    // Each visible swipe item is offered as a tap at once, whereas on Android the
                    // items appear only after the content is swiped.
                    foreach (var item in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.Where(i => i != null).SelectMany(i => i).OfType<SwipeItem>().Where(i => i.IsVisible))
                        o.Add("  " + Number("tap", item.Text, _ => item.OnInvoked()) + $"swipe \"{item.Text}\"");
                    break;
                case ItemsView items:
                    ShowItems(items, o);
                    break;
                case View camera when camera.GetType().Name == "CameraView":
                    o.Add($"camera ({(Equals(camera.GetType().GetProperty("IsScanning")?.GetValue(camera), true) ? "scanning: scan CODE" : "off")})");
                    break;
                default:
                    IEnumerable<Element> children = ((IElementController)e).LogicalChildren;
                    if (e is Grid)
                        children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
                    var lines = new List<string>();
                    foreach (var child in children.ToList())
                        Walk(child, lines);
                    // A row of labels reads as one line.
                    if (e is StackLayout { Orientation: StackOrientation.Horizontal } && lines.Count(l => !l.StartsWith("[")) > 1)
                        lines = new[] { string.Join(" ", lines.Where(l => !l.StartsWith("["))) }.Concat(lines.Where(l => l.StartsWith("["))).ToList();
                    o.AddRange(lines);
                    break;
            }
        }

        /// <summary>A CollectionView's items (and group headers) made from its templates, as its platform adapter would.</summary>
        static void ShowItems(ItemsView view, List<string> o)
        {
            // Each item of the source gets a view here, unlike Android's CollectionView, whose
            // RecyclerView creates views only for the items on screen and reuses them while
            // scrolling.
            var before = ItemViews.GetValue(view, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            var now = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
            var grouped = view is GroupableItemsView { IsGrouped: true } groupable ? groupable : null;
            foreach (var item in view.ItemsSource?.Cast<object>().ToList() ?? new List<object>())
            {
                if (grouped == null)
                {
                    ShowItem(view, view.ItemTemplate, item, "- ", before, now, o);
                    continue;
                }
                if (grouped.GroupHeaderTemplate != null)
                    ShowItem(view, grouped.GroupHeaderTemplate, item, "", before, now, o);
                foreach (var child in ((IEnumerable)item).Cast<object>().ToList())
                    ShowItem(view, view.ItemTemplate, child, "  - ", before, now, o);
            }
            foreach (var gone in before.Where(kv => !now.ContainsKey(kv.Key)))
                view.RemoveLogicalChild(gone.Value);
            ItemViews.AddOrUpdate(view, now);
            if (now.Count > 0 || view.EmptyView == null)
                return;
            if (view.EmptyView is View empty)
            {
                if (empty.Parent == null)
                {
                    view.AddLogicalChild(empty);
                    _changed = true;
                }
                Walk(empty, o);
            }
            else
                o.Add(view.EmptyView.ToString());
        }

        static void ShowItem(ItemsView view, DataTemplate template, object item, string bullet, Dictionary<object, View> before, Dictionary<object, View> now, List<string> o)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, view);
            if (template == null)
            {
                o.Add(bullet + item);
                return;
            }
            if (!now.TryGetValue(item, out var shown) && !before.TryGetValue(item, out shown))
            {
                shown = (View)template.CreateContent();
                shown.BindingContext = item;
                view.AddLogicalChild(shown);
                _changed = true;
            }
            now[item] = shown;
            var lines = new List<string>();
            Walk(shown, lines);
            o.AddRange(lines.Select((l, i) => (i == 0 ? bullet : new string(' ', bullet.Length)) + l));
        }

        /// <summary>What the platform does when it first shows an element: platform-enables pages, creates the
        /// renderer exported for it, and raises its LifecycleEffect's Loaded.</summary>
        static void Realize(Element e)
        {
            if (e is Page { IsPlatformEnabled: false } page)
            {
                page.IsPlatformEnabled = true;
                _changed = true;
            }
            if (e is Entry entry && !Renderers.TryGetValue(entry, out _)
                && Registrar.Registered.GetHandlerType(entry.GetType()) is Type type && typeof(EntryRenderer).IsAssignableFrom(type))
            {
                var renderer = (EntryRenderer)Activator.CreateInstance(type, Forms.Context);
                Renderers.Add(entry, renderer);
                renderer.SetElement(entry);
                _changed = true;
            }
            foreach (var effect in e.Effects.Where(f => f.GetType().Name == "LifecycleEffect").ToList())
            {
                if (Loaded.TryGetValue(effect, out _))
                    continue;
                Loaded.Add(effect, null);
                effect.GetType().GetMethod("RaiseLoaded")?.Invoke(effect, new object[] { e });
                _changed = true;
            }
        }

        static IElementController Enabled(VisualElement e) =>
            e.IsEnabled ? e : throw new InvalidOperationException("it is disabled");

        static string Disabled(VisualElement e) => e.IsEnabled ? "" : " (disabled)";

        /// <summary>The name of the binding context's command property holding <paramref name="command"/>, to label icon buttons.</summary>
        static string CommandName(object context, ICommand command) =>
            command == null ? "" : context?.GetType().GetProperties()
                .FirstOrDefault(p => typeof(ICommand).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0 && p.GetValue(context) == command)?.Name ?? "";
    }
}
