// Stand-in for the phone and its Xamarin.Forms platform: starts Civic.App, prints the page shown, carries out the finger's commands.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Civic.AppDatabase;
using Civic.CivicAPIs;
using DLToolkit.Forms.Controls;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Civic.Phone
{
    /// <summary>A pending alert or action sheet, as the phone shows it.</summary>
    public sealed class Dialog
    {
        internal readonly object Args;

        internal Dialog(object args)
        {
            Args = args;
            if (args is AlertArguments a)
            {
                Title = a.Title; Message = a.Message;
                Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList();
            }
            else
            {
                var s = (ActionSheetArguments)args;
                IsSheet = true; Title = s.Title;
                Buttons = (s.Buttons ?? Enumerable.Empty<string>()).Append(s.Destruction).Append(s.Cancel).Where(b => b != null).ToList();
            }
        }

        public bool IsSheet { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        public override string ToString() =>
            (IsSheet ? "sheet" : "alert") + (Title != null ? " \"" + Title + "\"" : "") + (Message != null ? ": " + Message : "")
            + " " + string.Join(" ", Buttons.Select(b => "[" + b + "]"));
    }

    /// <summary>
    /// The phone: its platform, its services, its screen and its finger. Every method runs page code on the
    /// calling thread, which is the phone's main thread, and lets it settle before it returns.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        /// <summary>Something on the screen that a command can find by name or text.</summary>
        sealed class Target { public string Name, Text, Hint; public object Element; public Action Tap; }

        public const string Help =
            "commands: type <name> <text> | pick <name> <index> | date <name> <yyyy-MM-dd> | time <name> <HH:mm> | switch <name> on|off\n" +
            "          tap <name or text> | row [<list>] <index> | refresh <list> | alert <button> | sheet <option> | back | show | help | quit\n" +
            "          a control with no name: its text or placeholder, in quotes when followed by more, e.g. type \"Enter E-Mail ID\" a@b";

        readonly TextWriter output;
        readonly StringBuilder log = new StringBuilder();
        readonly MainLoop loop = new MainLoop();
        readonly ModalNavigation modals = new ModalNavigation();
        readonly PhoneServices services;
        readonly string apiUrl;
        readonly List<Dialog> dialogs = new List<Dialog>();
        internal readonly List<string> toasts = new List<string>(), calls = new List<string>();
        readonly List<string> errors = new List<string>();
        readonly List<Target> targets = new List<Target>();
        List<Page> shown = new List<Page>();
        Dictionary<object, string> names = new Dictionary<object, string>();
        readonly HashSet<VisualElement> hooked = new HashSet<VisualElement>();
        VisualElement focused, picking;   // the control with the focus; a picker whose dialog is open

        /// <param name="output">where the screen and the phone's messages are printed (null: only returned)</param>
        /// <param name="dataDir">folder of civic.db; default: CIVIC_DATA_DIR, else civic-phone under the temp folder</param>
        /// <param name="apiUrl">the web API; default: CIVIC_API_URL, else the app's own BaseURL</param>
        public Phone(TextWriter output = null, string dataDir = null, string apiUrl = null)
        {
            this.output = output;
            dataDir = dataDir ?? Environment.GetEnvironmentVariable("CIVIC_DATA_DIR");
            if (string.IsNullOrEmpty(dataDir)) dataDir = Path.Combine(Path.GetTempPath(), "civic-phone");
            this.apiUrl = apiUrl ?? Environment.GetEnvironmentVariable("CIVIC_API_URL");
            services = new PhoneServices(this, dataDir);
            loop.OnError = Fail;
        }

        public App App { get; private set; }
        public int SettleTimeoutMs { get; set; } = 15000;
        /// <summary>How long the main loop must stay idle (no work, no request in flight) to count as settled.</summary>
        public int QuietMs { get; set; } = 100;
        /// <summary>The page shown: the innermost page of the top modal page or MainPage.</summary>
        public Page CurrentPage => Chain().LastOrDefault();
        public PopupPage Popup => PopupNavigation.Instance.PopupStack.LastOrDefault();
        public IReadOnlyList<Dialog> Alerts => dialogs;
        public IReadOnlyList<string> Toasts => toasts;
        public IReadOnlyList<string> Calls => calls;
        /// <summary>Exceptions that page code let escape (on a phone, the app would crash).</summary>
        public IReadOnlyList<string> Errors => errors;
        /// <summary>The entries of the drawer menu shown, if any.</summary>
        public IReadOnlyList<string> Drawer =>
            Chain().OfType<FlyoutPage>().Select(f => Rows(Descendants(f.Flyout).OfType<ListView>().FirstOrDefault())).FirstOrDefault() ?? new List<string>();

        /// <summary>Sets up the platform and the services, creates App and starts it; returns the screen.</summary>
        public string Start()
        {
            loop.Enter();
            int mark = log.Length;
            Device.PlatformServices = new HeadlessPlatform(loop, Print);
            Device.SetIdiom(TargetIdiom.Phone);
            services.Register();
            if (!string.IsNullOrEmpty(apiUrl)) BaseAPIs.BaseURL = apiUrl.EndsWith("/") ? apiUrl : apiUrl + "/";
            // A start is a new process on a phone: forget the database that an earlier App in this process opened.
            foreach (var field in typeof(App).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (field.FieldType == typeof(DB_Queries)) field.SetValue(null, null);
            while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => dialogs.Add(new Dialog(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => dialogs.Add(new Dialog(args)));

            App = new App();
            Application.Current = App;
            App.NavigationProxy.Inner = modals;
            App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) modals.Modals.Clear(); };
            App.SendStart();
            Settle();
            PrintScreen();
            return log.ToString(mark, log.Length - mark);
        }

        /// <summary>Carries out one command line, lets the app settle, prints the screen; returns all it printed.</summary>
        public string Execute(string command)
        {
            loop.Enter();
            int mark = log.Length;
            try { Run((command ?? "").Trim()); }
            catch (Exception ex) { Fail(ex); }
            Settle();
            PrintScreen();
            return log.ToString(mark, log.Length - mark);
        }

        /// <summary>Runs code on the phone's main thread (e.g. a test setting a control), then settles.</summary>
        public void Do(Action action)
        {
            loop.Enter();
            try { action(); } catch (Exception ex) { Fail(ex); }
            Settle();
        }

        /// <summary>
        /// Runs the main loop until it is idle: no queued work, no HTTP request in flight, no async handler running
        /// (unless it waits for an alert), for QuietMs; at most SettleTimeoutMs.
        /// </summary>
        public void Settle()
        {
            loop.Enter();
            var clock = Stopwatch.StartNew();
            long quietSince = 0;
            while (clock.ElapsedMilliseconds < SettleTimeoutMs)
            {
                if (loop.RunPending() | ShowPages()) { quietSince = clock.ElapsedMilliseconds; continue; }
                bool busy = HttpWatch.InFlight > 0 || (loop.Operations > 0 && dialogs.Count == 0);
                if (busy) quietSince = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - quietSince >= QuietMs) return;
                loop.WaitForWork(10);
            }
            Print($"[phone] the app is still busy after {SettleTimeoutMs} ms");
        }

        /// <summary>Answers the oldest alert or action sheet with one of its buttons, then settles.</summary>
        public bool AnswerAlert(string button)
        {
            loop.Enter();
            bool answered = Answer(button, null);
            Settle();
            return answered;
        }

        /// <summary>A control of the shown pages (or popup) by its x:Name / field name, visible or not.</summary>
        public T Find<T>(string name) where T : class
        {
            Names();
            return names.Where(kv => kv.Value == name).Select(kv => kv.Key).OfType<T>().FirstOrDefault();
        }

        /// <summary>The text of the current screen, as printed.</summary>
        public string Screen()
        {
            Names();
            targets.Clear();
            var sb = new StringBuilder();
            var chain = Chain();
            var drawer = new List<Target>();   // the drawer is hidden behind the page: its entries come last
            var page = chain.LastOrDefault();
            if (page == null) return "(nothing on screen)\n";
            sb.AppendLine("== " + string.Join(" > ", chain.Where(p => !(p is NavigationPage || p is FlyoutPage)).Select(Heading)) + " ==");
            foreach (var p in chain)
            {
                if (p is FlyoutPage flyout)
                {
                    var list = Descendants(flyout.Flyout).OfType<ListView>().FirstOrDefault();
                    var rows = Rows(list);
                    sb.AppendLine("drawer: " + string.Join(" | ", rows));
                    for (int i = 0; i < rows.Count; i++) { int row = i; drawer.Add(new Target { Text = rows[i], Tap = () => list.NotifyRowTapped(row, null) }); }
                }
                if (p is TabbedPage tabs)
                {
                    sb.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
                    foreach (var child in tabs.Children) targets.Add(new Target { Text = child.Title, Element = child, Tap = () => tabs.CurrentPage = child });
                }
            }
            var tools = chain.SelectMany(p => p.ToolbarItems).ToList();
            string ToolText(ToolbarItem t) => string.IsNullOrEmpty(t.Text) ? Source(t.IconImageSource) : t.Text;
            if (tools.Count > 0) sb.AppendLine("toolbar: " + string.Join(" | ", tools.Select(ToolText)));
            foreach (var item in tools)
                targets.Add(new Target { Name = NameOf(item), Text = ToolText(item), Element = item, Tap = () => ((IMenuItemController)item).Activate() });
            Render(page, sb);
            targets.AddRange(drawer);
            foreach (var v in AllPages().SelectMany(Descendants).OfType<VisualElement>().Where(hooked.Add).ToList())
                v.FocusChangeRequested += OnFocusRequest;
            var popup = Popup;
            if (popup != null)
            {
                targets.Clear();   // a popup covers the page
                sb.AppendLine("-- popup " + Heading(popup));
                Render(popup, sb);
            }
            if (picking != null)
            {
                string verb = picking is DatePicker ? "date" : picking is TimePicker ? "time" : "pick";
                sb.AppendLine($"!! {picking.GetType().Name} {NameOf(picking)} is open: {verb} {NameOf(picking)} <" + (verb == "date" ? "yyyy-MM-dd" : verb == "time" ? "HH:mm" : "index") + ">, or back");
                targets.Add(new Target { Name = NameOf(picking), Element = picking });
            }
            if (dialogs.Count > 0) sb.AppendLine("!! " + dialogs[0] + (dialogs.Count > 1 ? $"  (+{dialogs.Count - 1} more)" : ""));
            return sb.ToString();
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            services.Dispose();
        }

        internal void Print(string text)
        {
            lock (log) { log.AppendLine(text); output?.WriteLine(text); }
        }

        void PrintScreen() => Print(Screen().TrimEnd('\n'));

        void Fail(Exception ex)
        {
            if (ex is TargetInvocationException t && t.InnerException != null) ex = t.InnerException;
            errors.Add(ex.ToString());
            Print("[error] " + ex.GetType().Name + ": " + ex.Message);
        }

        // ---- the platform: which pages are shown, and their lifecycle ----

        /// <summary>The pages on screen, outermost first: the top modal page or MainPage, then what each container shows.</summary>
        List<Page> Chain()
        {
            var chain = new List<Page>();
            for (Page p = modals.Modals.LastOrDefault() ?? App?.MainPage; p != null && !chain.Contains(p);)
            {
                chain.Add(p);
                p = p is FlyoutPage flyout ? flyout.Detail : (p as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        IEnumerable<Page> AllPages() =>
            PopupNavigation.Instance.PopupStack.Reverse().Cast<Page>().Concat(Enumerable.Reverse(Chain()))
                .Concat(new[] { App?.MainPage }.Concat(modals.Modals).SelectMany(Pages)).Distinct();

        static IEnumerable<Page> Pages(Page page) =>
            page == null ? Enumerable.Empty<Page>() : new[] { page }.Concat(page.LogicalChildren.OfType<Page>().SelectMany(Pages));

        static IEnumerable<Element> Descendants(Element e) =>
            e == null ? Enumerable.Empty<Element>() : e.LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>
        /// What a platform does as pages come and go: each page gets a renderer (IsPlatformEnabled, which also posts
        /// the alerts it asked for before), a page that leaves the screen gets Disappearing, one that comes gets Appearing.
        /// </summary>
        bool ShowPages()
        {
            if (App == null) return false;
            bool changed = false;
            foreach (var page in AllPages().ToList())
                if (!page.IsPlatformEnabled) { page.IsPlatformEnabled = true; changed = true; }
            var now = Chain();
            foreach (var page in shown.Except(now).Reverse().ToList()) { page.SendDisappearing(); changed = true; }
            foreach (var page in now.Except(shown).ToList()) { page.SendAppearing(); changed = true; }
            shown = now;
            return changed;
        }

        // ---- the screen ----

        /// <summary>Maps each control that a page (or popup) keeps in a field, as XAML's x:Name does, to that name.</summary>
        void Names()
        {
            names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            foreach (var owner in AllPages())
                for (var type = owner.GetType(); type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.Name.StartsWith("<") && typeof(Element).IsAssignableFrom(field.FieldType)
                            && field.GetValue(owner) is Element value && !names.ContainsKey(value))
                            names[value] = field.Name;
        }

        string NameOf(object element) => element != null && names.TryGetValue(element, out var name) ? name : null;

        static string Heading(Page page) => string.IsNullOrEmpty(page.Title) ? page.GetType().Name : $"{page.Title} ({page.GetType().Name})";
        static string Q(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
        static string Source(ImageSource s) =>
            s is FileImageSource f ? f.File : s is UriImageSource u ? u.Uri?.ToString() : s == null ? "(none)" : "(picture)";

        /// <summary>Prints a visible element and what is inside it, and records it as a target for commands.</summary>
        void Render(Element e, StringBuilder sb)
        {
            if (e is VisualElement visual && !visual.IsVisible) return;
            string name = NameOf(e), text = null, hint = null, line = null;
            Action tap = null;
            List<string> rows = null;
            switch (e)
            {
                case Label l: text = l.Text ?? l.FormattedText?.ToString(); line = "Label " + Q(text); break;
                case InputView input:
                    text = input.Text;
                    hint = input.Placeholder;
                    bool secret = e is Entry entry && entry.IsPassword && text != null;
                    line = e.GetType().Name + " " + Q(secret ? new string('*', text.Length) : text)
                        + (string.IsNullOrWhiteSpace(input.Placeholder) ? "" : " placeholder " + Q(input.Placeholder)) + (input.IsReadOnly ? " (read-only)" : "");
                    break;
                case Button b: text = b.Text; line = "Button " + Q(b.Text); tap = b.SendClicked; break;
                case ImageButton ib: line = "ImageButton " + Source(ib.Source); tap = ib.SendClicked; break;
                case Picker p:
                    var items = p.Items;
                    line = $"Picker {Q(p.Title)} = " + (p.SelectedIndex >= 0 && p.SelectedIndex < items.Count ? Q(items[p.SelectedIndex]) : "(none)")
                        + $"  ({items.Count} items" + (items.Count <= 12 ? string.Concat(items.Select((x, i) => $" {i}:{x}")) : "") + ")";
                    break;
                case DatePicker d: line = "DatePicker " + d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                case TimePicker t: line = "TimePicker " + t.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture); break;
                case Switch s: line = "Switch " + (s.IsToggled ? "on" : "off"); break;
                case CheckBox c: line = "CheckBox " + (c.IsChecked ? "on" : "off"); break;
                case FlowListView f: line = $"FlowListView {f.FlowItemsSource?.Count ?? 0} items"; break;
                case ListView list:
                    rows = Rows(list);
                    line = $"ListView {rows.Count} rows" + (list.IsRefreshing ? " (refreshing)" : "");
                    break;
                case Image i: text = Source(i.Source); line = e.GetType().Name + " " + text; break;
                case ActivityIndicator a: line = "ActivityIndicator" + (a.IsRunning ? " running" : ""); break;
                case Page _: case Layout _: break;
                default: if (name != null) line = e.GetType().Name; break;
            }
            bool ownTap = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (line == null && ownTap && !(e is Page)) line = e.GetType().Name;
            if (line != null)
            {
                if (e is VisualElement v && !v.IsEnabled) line += " (disabled)";
                if (ownTap) line += " (tap)";
                sb.AppendLine("  " + (name != null ? name + ": " : "") + line);
                for (int i = 0; rows != null && i < rows.Count; i++) sb.AppendLine($"      [{i}] {rows[i]}");
                targets.Add(new Target { Name = name, Text = text, Hint = hint, Element = e, Tap = tap ?? TapOf(e) });
            }
            if (e is Page || e is Layout)
                foreach (var child in e.LogicalChildren.ToList()) Render(child, sb);
        }

        /// <summary>
        /// Focus() as a platform answers it: the control gets IsFocused (Focused / Unfocused events), and a picker
        /// opens its dialog, even when the picker itself is hidden (a page's own button often opens it).
        /// </summary>
        void OnFocusRequest(object sender, VisualElement.FocusRequestArgs args)
        {
            var v = (VisualElement)sender;
            if (args.Focus && focused != null && focused != v) SetFocus(focused, false);
            SetFocus(v, args.Focus);
            if (args.Focus && (v is Picker || v is DatePicker || v is TimePicker)) picking = v;
            else if (!args.Focus && picking == v) picking = null;
            args.Result = true;
        }

        void SetFocus(VisualElement v, bool on)
        {
            ((IElementController)v).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, on);
            focused = on ? v : focused == v ? null : focused;
        }

        /// <summary>A tap on a view reaches the nearest tap gesture on it or on a view around it.</summary>
        static Action TapOf(Element e)
        {
            for (var x = e; x != null && !(x is Page); x = x.Parent)
                if (x is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer g)
                    return () => g.SendTapped(v);
            return null;
        }

        /// <summary>Each row of a list, as its cell (made from the ItemTemplate, bound to the item) shows it.</summary>
        static List<string> Rows(ListView list)
        {
            var rows = new List<string>();
            if (list?.ItemsSource == null) return rows;
            var cells = list.TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var texts = cell is TextCell tc ? new[] { tc.Text, tc.Detail } : cell is ViewCell vc ? Texts(vc.View) : new[] { cell.BindingContext?.ToString() };
                rows.Add(string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim().Replace("\n", " "))));
            }
            return rows;
        }

        static IEnumerable<string> Texts(Element e)
        {
            if (e == null || e is VisualElement v && !v.IsVisible) return Enumerable.Empty<string>();
            var own = e is Label l ? l.Text ?? l.FormattedText?.ToString() : e is Button b ? b.Text : (e as InputView)?.Text;
            return new[] { own }.Concat(e.LogicalChildren.SelectMany(Texts));
        }

        // ---- the finger ----

        void Run(string line)
        {
            if (line.Length == 0 || line == "show") return;
            var parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            if (verb == "help") { Print(Help); return; }
            if (dialogs.Count > 0 && verb != "alert" && verb != "sheet")
            {
                Print($"[phone] an {(dialogs[0].IsSheet ? "action sheet" : "alert")} is open: answer it first");
                return;
            }
            Screen();   // the names and targets of the screen as it is now
            int end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
            string name = end < 0 ? rest.Trim('"') : rest.Substring(rest.StartsWith("\"") ? 1 : 0, end - (rest.StartsWith("\"") ? 1 : 0));
            string arg = end < 0 ? "" : rest.Substring(end + 1).Trim();
            switch (verb)
            {
                case "type":
                    var input = Control<InputView>(name, "entry");
                    if (input != null && input.IsReadOnly) Print($"[phone] {name} is read-only");
                    else if (input != null) input.Text = arg;
                    break;
                case "pick":
                    var picker = Control<Picker>(name, "picker");
                    if (picker != null && Index(arg, picker.Items.Count, out int item)) { picker.SelectedIndex = item; Close(picker); }
                    break;
                case "date":
                    var datePicker = Control<DatePicker>(name, "date picker");
                    if (datePicker == null) break;
                    if (DateTime.TryParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) { datePicker.Date = date; Close(datePicker); }
                    else Print("[phone] a date is yyyy-MM-dd");
                    break;
                case "time":
                    var timePicker = Control<TimePicker>(name, "time picker");
                    if (timePicker == null) break;
                    if (TimeSpan.TryParseExact(arg, @"h\:mm", CultureInfo.InvariantCulture, out var time)) { timePicker.Time = time; Close(timePicker); }
                    else Print("[phone] a time is HH:mm");
                    break;
                case "switch":
                    var toggle = Control<View>(name, "switch", v => v is Switch || v is CheckBox);
                    if (toggle == null) break;
                    if (arg != "on" && arg != "off") { Print("[phone] switch <name> on|off"); break; }
                    if (toggle is Switch sw) sw.IsToggled = arg == "on"; else ((CheckBox)toggle).IsChecked = arg == "on";
                    break;
                case "tap":
                    var target = Find(rest.Trim('"'), null);
                    if (target == null) Print($"[phone] nothing named or showing {Q(rest)} on screen");
                    else if (target.Tap == null) Print($"[phone] {Q(rest)} does not react to a tap");
                    else if (Usable(target, rest)) target.Tap();
                    break;
                case "row":
                    var lists = targets.Where(t => t.Element is ListView).ToList();
                    if (arg == "" && lists.Count == 1) { arg = name; name = lists[0].Name ?? ""; }   // "row <n>" with one list shown
                    var list = Control<ListView>(name, "list");
                    if (list is FlowListView flow) { if (Index(arg, flow.FlowItemsSource?.Count ?? 0, out int n)) flow.FlowItemTap(flow.FlowItemsSource[n]); }
                    else if (list != null && Index(arg, Rows(list).Count, out int r)) list.NotifyRowTapped(r, null);
                    break;
                case "refresh":
                    var pulled = Control<ListView>(name, "list");
                    if (pulled == null) break;
                    if (!pulled.IsPullToRefreshEnabled || !pulled.RefreshAllowed) Print($"[phone] {name} cannot be pulled to refresh");
                    else pulled.BeginRefresh();
                    break;
                case "alert": Answer(rest, false); break;
                case "sheet": Answer(rest, true); break;
                case "back": Back(); break;
                default: Print($"[phone] unknown command {Q(verb)}\n" + Help); break;
            }
        }

        /// <summary>A target by name, else by its text or placeholder (one that reacts to a tap first).</summary>
        Target Find(string key, Func<object, bool> kind)
        {
            bool Is(string s) => s != null && string.Equals(s.Trim(), key, StringComparison.OrdinalIgnoreCase);
            var fits = targets.Where(t => kind == null || kind(t.Element)).ToList();
            return fits.FirstOrDefault(t => t.Name == key) ?? fits.Where(t => Is(t.Text) || Is(t.Hint)).OrderBy(t => t.Tap == null).FirstOrDefault();
        }

        bool Usable(Target target, string key)
        {
            if (target.Element is VisualElement v && !v.IsEnabled || target.Element is MenuItem m && !m.IsEnabled)
            {
                Print($"[phone] {key} is disabled");
                return false;
            }
            return true;
        }

        /// <summary>A visible, enabled control of the screen of type T by name (or text).</summary>
        T Control<T>(string key, string what, Func<object, bool> kind = null) where T : class
        {
            var target = Find(key, x => x is T && (kind == null || kind(x)));
            if (target == null) { Print($"[phone] no {what} {Q(key)} on screen"); return null; }
            return Usable(target, key) ? (T)target.Element : null;
        }

        /// <summary>The picker's dialog closes once a value is chosen.</summary>
        void Close(VisualElement picker) { if (picker == picking) picker.Unfocus(); }

        bool Index(string text, int count, out int index)
        {
            if (int.TryParse(text, out index) && index >= 0 && index < count) return true;
            Print($"[phone] index {Q(text)} is not between 0 and {count - 1}");
            return false;
        }

        bool Answer(string button, bool? sheet)
        {
            if (dialogs.Count == 0) { Print("[phone] no alert or action sheet is open"); return false; }
            var dialog = dialogs[0];
            if (sheet != null && dialog.IsSheet != sheet) { Print("[phone] the open dialog is an " + (dialog.IsSheet ? "action sheet: use sheet" : "alert: use alert")); return false; }
            var chosen = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (chosen == null) { Print($"[phone] the {(dialog.IsSheet ? "action sheet" : "alert")} has no button {Q(button)}"); return false; }
            dialogs.RemoveAt(0);
            if (dialog.Args is AlertArguments alert) alert.SetResult(chosen == alert.Accept);
            else ((ActionSheetArguments)dialog.Args).SetResult(chosen);
            return true;
        }

        /// <summary>The back button: closes the top popup, else the top modal page, else goes back inside the main page.</summary>
        void Back()
        {
            if (picking != null) picking.Unfocus();
            else if (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync();
            else if (modals.Modals.Count > 0) { if (!modals.Modals.Last().SendBackButtonPressed()) App.NavigationProxy.PopModalAsync(); }
            else if (App?.MainPage == null || !App.MainPage.SendBackButtonPressed()) Print("[phone] nothing to go back to (the phone would leave the app)");
        }
    }
}
