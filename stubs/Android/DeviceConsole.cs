// Stand-in for the phone itself (Android's UI thread and screen): a text console that prints the page on top and takes commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SignaturePad.Forms;
using ZXing.Net.Mobile.Forms;

namespace Xamarin.Forms.Platform.Android
{
    // The UI thread: one queue of work; the screen is printed when it goes idle
    public static class UiLoop
    {
        /// <summary>
        /// Each item is an action and whether it counts as busy for WaitSettled.
        /// </summary>
        static readonly BlockingCollection<Tuple<Action, bool>> queue = new BlockingCollection<Tuple<Action, bool>>();
        static Thread thread;
        static volatile bool running = true;
        /// <summary>
        /// Count of async void handlers still running; while above zero WaitSettled wants a longer
        /// quiet spell.
        /// </summary>
        static int pending;
        /// <summary>
        /// Ticks of the last busy post or run; the quiet time is measured from here.
        /// </summary>
        static long lastBusy = DateTime.UtcNow.Ticks;

        class Context : SynchronizationContext
        {
            /// <summary>
            /// Awaits inside handlers capture this context, so their continuations come back onto
            /// the loop thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { UiLoop.Post(() => d(state)); }

            public override void Send(SendOrPostCallback d, object state)
            {
                // On the loop thread the callback must run inline: posting it and waiting would
                // block the only thread that could run it.
                if (Thread.CurrentThread == thread)
                {
                    d(state);
                    return;
                }
                var done = new ManualResetEventSlim();
                UiLoop.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }

            // async void handlers still running (e.g. awaiting the server)
            public override void OperationStarted() { Interlocked.Increment(ref pending); }
            public override void OperationCompleted() { Interlocked.Decrement(ref pending); }
            /// <summary>
            /// The same instance is handed out so every copy updates one pending count.
            /// </summary>
            public override SynchronizationContext CreateCopy() { return this; }
        }

        public static void Post(Action action) { Post(action, true); }

        // busy = false for timer ticks, which don't keep the input waiting
        internal static void Post(Action action, bool busy)
        {
            if (busy)
                Interlocked.Exchange(ref lastBusy, DateTime.UtcNow.Ticks);
            // The stamp is set again after the action runs, so quiet time counts from the end of
            // the last busy action.
            queue.Add(Tuple.Create(action, busy));
        }

        public static void Quit() { running = false; }

        public static void Run()
        {
            // Recorded before anything can call Send, which compares against it.
            thread = Thread.CurrentThread;
            // Set on the loop thread before input starts, so every handler run here sees this
            // context.
            SynchronizationContext.SetSynchronizationContext(new Context());
            Console.OutputEncoding = Encoding.UTF8;
            new Thread(Read) { IsBackground = true }.Start();
            while (running)
            {
                Tuple<Action, bool> item;
                // The timeout lets the loop re-check running after Quit even when nothing is
                // queued.
                if (!queue.TryTake(out item, 100))
                    continue;
                try
                {
                    // A failing action is printed and the loop carries on with the next one.
                    item.Item1();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!! " + ex.GetType().Name + ": " + ex.Message);
                }
                if (item.Item2)
                    Interlocked.Exchange(ref lastBusy, DateTime.UtcNow.Ticks);
                // The screen is printed only once a burst of work has drained, and only if it
                // changed.
                if (queue.Count == 0)
                    Screen.Render(false);
            }
        }

        // Standard input, one command a line, each given once the app has settled
        static void Read()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Each command waits for the app to settle, so it acts on the screen the previous
                // one produced.
                WaitSettled();
                var command = line;
                var done = new ManualResetEventSlim();
                Post(() =>
                {
                    try
                    {
                        // With piped input the command is echoed, so the transcript shows it next
                        // to its output.
                        if (Console.IsInputRedirected)
                            Console.WriteLine("> " + command);
                        Screen.Command(command);
                    }
                    finally { done.Set(); }
                });
                // The next line is not read until this command has run on the loop thread.
                done.Wait();
            }
            // At end of input the app is given time to settle, then the loop is stopped from its
            // own thread.
            WaitSettled();
            Post(Quit);
        }

        static void WaitSettled()
        {
            var start = DateTime.UtcNow;
            // After 30 seconds the command goes ahead whether or not the app has settled.
            while (DateTime.UtcNow - start < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(50);
                // Interlocked.Read because lastBusy is a long written from other threads.
                var quiet = new TimeSpan(DateTime.UtcNow.Ticks - Interlocked.Read(ref lastBusy));
                // 250 ms of quiet is enough normally; a handler still awaiting needs 3 s, unless
                // an alert is open and it is waiting for the answer.
                var needed = pending <= 0 || Screen.AlertOpen ? TimeSpan.FromMilliseconds(250) : TimeSpan.FromSeconds(3);
                if (queue.Count == 0 && quiet >= needed)
                    return;
            }
        }
    }

    // Prints the page on top and acts out the commands on it
    public static class Screen
    {
        const string Help = "commands (<target>: x:Name, text, placeholder or kind): tap <target> | type <target> <text> | pick <target> <n> (1-based) | date <target> <yyyy-MM-dd> | toggle <target> | select <n> | sign <target> | scan <text> | yes | no | back | show | quit";
        /// <summary>
        /// Alerts stack up; the last one is shown and answered first.
        /// </summary>
        static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        static readonly object token = new object();
        static string last;

        internal static bool AlertOpen { get { return alerts.Count > 0; } }

        internal static void Listen()
        {
            // Posted so the list is only changed on the loop thread.
            MessagingCenter.Subscribe<Page, AlertArguments>(token, Page.AlertSignalName, (page, args) => UiLoop.Post(() => alerts.Add(args)));
        }

        static Page Top()
        {
            var app = Application.Current;
            if (app == null || app.MainPage == null)
                return null;
            var modals = app.MainPage.Navigation.ModalStack;
            // The top is the last modal page, or else the main page, unwrapped to what is actually
            // shown.
            return Resolve(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage);
        }

        static Page Resolve(Page page)
        {
            if (page is NavigationPage && ((NavigationPage)page).CurrentPage != null)
                return Resolve(((NavigationPage)page).CurrentPage);
            if (page is MasterDetailPage)
            {
                var md = (MasterDetailPage)page;
                // A master-detail page shows its master while presented, otherwise its detail; if
                // that is null the container itself is used.
                var shown = md.IsPresented ? md.Master : md.Detail;
                return shown == null ? page : Resolve(shown);
            }
            return page;
        }

        // The visible elements of the top page in order, toolbar items first
        static List<Element> Visible()
        {
            var found = new List<Element>();
            var page = Top();
            if (page == null)
                return found;
            // Toolbar items come first, so Find picks a toolbar item over page content with the
            // same text.
            found.AddRange(page.ToolbarItems);
            foreach (var child in page.LogicalChildren)
                Walk(child, found);
            return found;
        }

        static void Walk(Element e, List<Element> found)
        {
            // A hidden element hides its whole subtree.
            if (e is VisualElement && !((VisualElement)e).IsVisible)
                return;
            found.Add(e);
            foreach (var child in e.LogicalChildren)
                Walk(child, found);
        }

        internal static void Render(bool force)
        {
            var page = Top();
            if (page == null)
                return;
            var text = new StringBuilder();
            text.AppendLine("=== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"") + " ===");
            foreach (var e in Visible())
            {
                var line = Describe(e);
                if (line != null)
                    text.AppendLine(line);
            }
            if (alerts.Count > 0)
            {
                var a = alerts[alerts.Count - 1];
                // With no accept button only the cancel text is shown.
                text.AppendLine("ALERT " + a.Title + ": " + a.Message + " [" + (a.Accept == null ? a.Cancel : a.Accept + "/" + a.Cancel) + "]");
            }
            var screen = text.ToString();
            // Only a changed screen is printed, unless "show" forces it.
            if (force || screen != last)
                Console.Write(screen);
            last = screen;
        }

        static bool Tappable(Element e)
        {
            return e is Button || e is ToolbarItem || (e is View && ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        static Cell CellOf(Element e)
        {
            for (var x = e; x != null; x = x.Parent)
                if (x is Cell)
                    return (Cell)x;
            return null;
        }

        static string Describe(Element e)
        {
            string name = string.IsNullOrEmpty(e.StyleId) ? "" : " #" + e.StyleId;
            string mark = Tappable(e) ? "* " : "  ";
            string text = null;
            // A cell is printed as one line, and elements inside it return null so they are not
            // listed twice.
            if (e is Cell)
                return DescribeCell((Cell)e);
            if (CellOf(e) != null)
                return null;
            if (e is Label)
                text = ((Label)e).Text;
            else if (e is Button)
                text = ((Button)e).Text;
            else if (e is MenuItem)
                text = ((MenuItem)e).Text;
            else if (e is InputView)
            {
                var input = (InputView)e;
                // A password shows one bullet per character.
                text = input is Entry && ((Entry)input).IsPassword ? new string('•', (input.Text ?? "").Length) : input.Text;
                text = (text + (string.IsNullOrEmpty(input.Placeholder) ? "" : " [" + input.Placeholder + "]")).Trim();
            }
            else if (e is Picker)
            {
                var picker = (Picker)e;
                var items = picker.Items.Select((item, i) => (i + 1) + ":" + item);
                // Selected item, then the 1-based choices, e.g. "B {1:A, 2:B}" when index 1 is
                // selected.
                text = ((picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + " {" + string.Join(", ", items) + "}").Trim();
            }
            else if (e is DatePicker)
                text = ((DatePicker)e).Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            else if (e is Switch)
                text = ((Switch)e).IsToggled ? "on" : "off";
            else if (e is Image)
                text = Convert.ToString(((Image)e).Source);
            else if (e is FFImageLoading.Forms.CachedImage)
                text = Convert.ToString(((FFImageLoading.Forms.CachedImage)e).Source);
            else if (e is ActivityIndicator)
                text = ((ActivityIndicator)e).IsRunning ? "running" : "stopped";
            else if (e is WebView)
            {
                var web = (WebView)e;
                var page = Regex.Replace(Regex.Replace(web.PageText ?? "", "<[^>]*>", " "), @"\s+", " ").Trim();
                // Tags are stripped and whitespace collapsed; text longer than 200 characters is
                // cut and ends with "…".
                text = (web.Source is UrlWebViewSource ? ((UrlWebViewSource)web.Source).Url + " | " : "") + (page.Length > 200 ? page.Substring(0, 200) + "…" : page);
            }
            else if (e is SignaturePadView)
                text = ((SignaturePadView)e).IsBlank ? "blank" : ((SignaturePadView)e).Strokes.Count + " strokes";
            else if (e is ZXingScannerView)
                text = ((ZXingScannerView)e).IsScanning ? "scanning" : "paused";
            else if (e is ListView)
                text = null;
            else if (e is Layout || e is BoxView || !(e is View))
                return mark == "* " ? mark + e.GetType().Name + name : null;
            else if (e is View && e.GetType().Namespace == "Xamarin.Forms" && string.IsNullOrEmpty(name))
                return null;
            // Empty labels with no name that cannot be tapped would only add blank lines.
            if (e is Label && string.IsNullOrEmpty(text) && name == "" && mark == "  ")
                return null;
            return mark + e.GetType().Name + name + (text == null ? "" : ": " + text);
        }

        static string DescribeCell(Cell cell)
        {
            var list = cell.Parent as ListView;
            var inside = new List<Element>();
            Walk(cell, inside);
            var texts = inside.OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
            var shown = texts.Count > 0 ? string.Join(" | ", texts) : Convert.ToString(cell.BindingContext);
            if (cell.IsGroupHeader || list == null)
                return "  -- " + shown;
            // Numbered from 1 over non-header cells, the same numbering select uses.
            int number = list.TemplatedItems.Where(c => !c.IsGroupHeader).ToList().IndexOf(cell) + 1;
            return "  [" + number + "] " + shown;
        }

        static string TextOf(Element e)
        {
            if (e is Label) return ((Label)e).Text;
            if (e is Button) return ((Button)e).Text;
            if (e is MenuItem) return ((MenuItem)e).Text;
            if (e is InputView) return ((InputView)e).Text;
            if (e is Image) return Convert.ToString(((Image)e).Source);
            return null;
        }

        // By x:Name, then visible text or placeholder (case-insensitive), then text containing it, then the first of a kind so named
        static Element Find(string target, Type kind = null)
        {
            var all = Visible();
            if (kind != null)
                all = all.Where(e => kind.IsInstanceOfType(e)).ToList();
            Func<string, bool> same = s => string.Equals(s, target, StringComparison.OrdinalIgnoreCase);
            return all.FirstOrDefault(e => same(e.StyleId))
                ?? all.FirstOrDefault(e => same(TextOf(e)))
                ?? all.FirstOrDefault(e => e is InputView && same(((InputView)e).Placeholder))
                ?? all.FirstOrDefault(e => TextOf(e) != null && target.Length > 1 && TextOf(e).IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? all.FirstOrDefault(e => same(e.GetType().Name));
        }

        // "<target> <argument>": a quoted target, or the shortest leading words that name an element (of the kind, if there is one)
        static Element FindWithArgument(string rest, Type kind, out string target, out string argument)
        {
            rest = rest.Trim();
            argument = "";
            if (rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0)
            {
                int end = rest.IndexOf('"', 1);
                target = rest.Substring(1, end - 1);
                argument = rest.Substring(end + 1).Trim();
                // A quoted target may name an element of any kind if none of the wanted kind
                // matches.
                return Find(target, kind) ?? Find(target);
            }
            var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // First only elements of the verb's kind, then any; the shortest matching prefix wins,
            // e.g. "type Name John Smith" gives target "Name" and argument "John Smith".
            foreach (var only in new[] { kind, null })
                for (int k = 1; k <= words.Length; k++)
                {
                    target = string.Join(" ", words.Take(k));
                    var found = Find(target, only);
                    if (found != null)
                    {
                        argument = string.Join(" ", words.Skip(k));
                        return found;
                    }
                }
            // With no match the first word names what was not found.
            target = words.FirstOrDefault() ?? "";
            return null;
        }

        internal static void Command(string line)
        {
            line = line.Trim();
            if (line.Length == 0)
                return;
            int space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            // While an alert is open only yes, no, back, show and quit are taken.
            if (AlertOpen && (verb == "tap" || verb == "type" || verb == "pick" || verb == "date" || verb == "toggle" || verb == "select" || verb == "sign" || verb == "scan"))
            {
                Console.WriteLine("?? an alert is open: yes or no");
                return;
            }
            string target, argument;
            Element e;
            switch (verb)
            {
                case "show": Render(true); return;
                case "quit": UiLoop.Quit(); return;
                case "yes": Answer(true); return;
                case "no": Answer(false); return;
                case "back": Back(); return;
                case "tap": Tap(rest); return;
                case "select": Select(rest); return;
                case "scan":
                    var scanner = Visible().OfType<ZXingScannerView>().FirstOrDefault();
                    if (scanner == null)
                        Console.WriteLine("?? no scanner on the screen");
                    else
                        scanner.SendScanResult(rest);
                    return;
                case "type":
                case "pick":
                case "date":
                case "toggle":
                case "sign":
                    var kinds = new Dictionary<string, Type> { { "type", typeof(InputView) }, { "pick", typeof(Picker) }, { "date", typeof(DatePicker) }, { "toggle", typeof(Switch) }, { "sign", typeof(SignaturePadView) } };
                    e = FindWithArgument(rest, kinds[verb], out target, out argument);
                    break;
                default:
                    Console.WriteLine("?? unknown command " + verb + "; " + Help);
                    return;
            }
            // A match of another kind (from the any-kind fallback) falls through to the last
            // branch, which names its type.
            if (e == null)
                Console.WriteLine("?? no " + target);
            else if (verb == "type" && e is InputView)
                ((InputView)e).Text = argument;
            else if (verb == "pick" && e is Picker)
            {
                int n;
                if (int.TryParse(argument, out n))
                    ((Picker)e).SelectedIndex = n - 1;
                else
                    Console.WriteLine("?? pick " + target + " <n>: n is 1-based");
            }
            else if (verb == "date" && e is DatePicker)
            {
                DateTime date;
                if (DateTime.TryParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    ((DatePicker)e).Date = date;
                else
                    Console.WriteLine("?? date " + target + " <yyyy-MM-dd>");
            }
            else if (verb == "toggle" && e is Switch)
                ((Switch)e).IsToggled = !((Switch)e).IsToggled;
            else if (verb == "sign" && e is SignaturePadView)
            {
                var pad = (SignaturePadView)e;
                // Without a requested size the pad is taken as 300 by 150.
                float w = (float)(pad.WidthRequest > 0 ? pad.WidthRequest : 300), h = (float)(pad.HeightRequest > 0 ? pad.HeightRequest : 150);
                // Five points zigzag across the pad: x at 10%, 30%, 50%, 70%, 90% of the width, y
                // alternating 70% and 30% of the height, e.g. x = 30, 90, 150, 210, 270 for width
                // 300.
                pad.AddStroke(Enumerable.Range(0, 5).Select(i => new PointF(w * (0.1f + 0.2f * i), h * (i % 2 == 0 ? 0.7f : 0.3f))).ToArray());
            }
            else
                Console.WriteLine("?? " + target + " is a " + e.GetType().Name);
        }

        static void Tap(string target)
        {
            // Quotes are only stripped; the whole rest of the line is the target.
            target = target.Trim('"');
            var e = Find(target);
            if (e == null)
            {
                Console.WriteLine("?? no " + target);
                return;
            }
            // Only the found element's own IsEnabled is checked, not its parents'.
            if (e is VisualElement && !((VisualElement)e).IsEnabled)
            {
                Console.WriteLine("?? " + target + " is disabled");
                return;
            }
            if (e is Button)
            {
                ((Button)e).SendClicked();
                return;
            }
            if (e is MenuItem)
            {
                ((MenuItem)e).Activate();
                return;
            }
            // Up the parents: the first view with tap recognizers fires all of them; a cell in a
            // list is selected instead.
            for (var x = e; x != null; x = x.Parent)
            {
                var taps = x is View ? ((View)x).GestureRecognizers.OfType<TapGestureRecognizer>().ToList() : new List<TapGestureRecognizer>();
                if (taps.Count > 0)
                {
                    foreach (var tap in taps)
                        tap.SendTapped((View)x);
                    return;
                }
                if (x is Cell && x.Parent is ListView)
                {
                    ((ListView)x.Parent).SelectedItem = x.BindingContext;
                    return;
                }
            }
            Console.WriteLine("?? " + target + " is not tappable");
        }

        // select <n> on the first visible list
        static void Select(string rest)
        {
            var list = Visible().OfType<ListView>().FirstOrDefault();
            int n;
            if (list == null || !int.TryParse(rest, out n))
            {
                Console.WriteLine("?? no list for select " + rest);
                return;
            }
            // Same numbering as the screen shows for cells.
            var cells = list.TemplatedItems.Where(c => !c.IsGroupHeader).ToList();
            if (n < 1 || n > cells.Count)
                Console.WriteLine("?? no item " + n);
            else
                list.SelectedItem = cells[n - 1].BindingContext;
        }

        static void Answer(bool yes)
        {
            if (alerts.Count == 0)
            {
                Console.WriteLine("?? no alert");
                return;
            }
            var alert = alerts[alerts.Count - 1];
            alerts.Remove(alert);
            // Yes counts only when the alert has an accept button; an alert with only cancel
            // always gets false.
            alert.SetResult(yes && alert.Accept != null);
        }

        // Hardware back: the page first, then the modal stack, else the app closes
        static void Back()
        {
            // Back with an alert open answers it with no.
            if (AlertOpen)
            {
                Answer(false);
                return;
            }
            var app = Application.Current;
            if (app == null || app.MainPage == null)
            {
                UiLoop.Quit();
                return;
            }
            var modals = app.MainPage.Navigation.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            // The page may handle back itself; it is the top modal or main page as is, not the
            // page shown inside it.
            if (page.SendBackButtonPressed())
                return;
            if (modals.Count > 0)
                app.MainPage.Navigation.PopModalAsync();
            else
                UiLoop.Quit();
        }
    }
}
