// Test harness: the phone's UI thread for the pages, the server replacement started fresh for each test,
// and the alerts, links and printed lines the app sends outwards.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IMPClient_V1._0;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IMPClient.Tests
{
    // One UI thread: posted work runs on it; Settle() waits until the queue is empty, no HTTP call is
    // in flight and every async handler has finished (or waits on an open alert).
    public sealed class Ui : SynchronizationContext, IPlatformServices, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        /// <summary>
        /// queued counts posted actions that have not finished. pending counts open async-void
        /// operations. inFlight counts HTTP requests between their Start and Stop events.
        /// </summary>
        int queued, pending, inFlight;
        public readonly List<AlertArguments> Alerts = new List<AlertArguments>();
        public readonly List<string> Opened = new List<string>();
        public readonly List<Func<bool>> Timers = new List<Func<bool>>();
        public readonly List<Exception> Errors = new List<Exception>();
        public readonly List<string> Requests = new List<string>();   // every HTTP request the app sends: its URI, and the body of a POST

        public Ui()
        {
            new Thread(() =>
            {
                // Awaits in handlers resume on this same thread, so all app code stays on one UI
                // thread.
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    // A throwing action is recorded in Errors instead of ending the loop, so later
                    // posts still run.
                    try { action(); }
                    catch (Exception ex) { Errors.Add(ex); }
                    finally { Interlocked.Decrement(ref queued); }
                }
            }) { IsBackground = true }.Start();
            DiagnosticListener.AllListeners.Subscribe(this);
            Device.PlatformServices = this;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) => { lock (Alerts) Alerts.Add(args); });
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            // The count goes up before the action is queued, so Settle never sees zero while work
            // is waiting.
            Interlocked.Increment(ref queued);
            queue.Add(() => d(state));
        }
        public override void OperationStarted() { Interlocked.Increment(ref pending); }
        public override void OperationCompleted() { Interlocked.Decrement(ref pending); }

        public string RuntimePlatform { get { return Device.Android; } }
        /// <summary>
        /// This goes through Post so the work counts toward Settle.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) { Post(_ => action(), null); }
        /// <summary>
        /// Callbacks are only stored and nothing here fires them. A test calls one itself to
        /// simulate a tick.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) { Timers.Add(callback); }
        public void OpenUriAction(Uri uri) { Opened.Add(uri.ToString()); }

        public void OnNext(DiagnosticListener listener)
        {
            // Only HttpClient's listener is followed. Its events drive inFlight and Requests.
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref inFlight);
                // The request is recorded at Start, so a request whose sending later fails still
                // appears.
                if (e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) is System.Net.Http.HttpRequestMessage r) lock (Requests) Requests.Add(r.RequestUri + (r.Content == null ? "" : " " + r.Content.ReadAsStringAsync().Result));
            }
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }

        public AlertArguments OpenAlert
        {
            // An alert is open while its result task is unfinished. When several are open, the
            // latest one is returned.
            get { lock (Alerts) return Alerts.LastOrDefault(a => !a.Result.Task.IsCompleted); }
        }

        public void Settle()
        {
            var clock = Stopwatch.StartNew();
            // Five idle samples in a row, 10 ms apart, are needed, because a continuation can post
            // new work just after the queue empties. Any busy sample resets the count to zero.
            for (int quiet = 0; quiet < 5;)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "the app did not settle");
                Thread.Sleep(10);
                // An open alert counts as idle even with pending operations, since the handler
                // awaiting the answer cannot finish until the test replies.
                bool idle = queued == 0 && inFlight == 0 && (pending == 0 || OpenAlert != null);
                quiet = idle ? quiet + 1 : 0;
            }
        }

        // Runs on the UI thread, then waits until the app has settled
        public void Do(Action action)
        {
            Post(_ => action(), null);
            Settle();
        }

        public T Get<T>(Func<T> read)
        {
            // If read throws, the exception goes to Errors and the default value is returned.
            T value = default(T);
            Do(() => value = read());
            return value;
        }

        // Answers the open alert (yes = accept, or the only button)
        public AlertArguments Answer(bool yes)
        {
            var alert = OpenAlert;
            Assert.True(alert != null, "no alert is open");
            // Setting the result goes through Do so the code awaiting the alert runs and settles
            // before this returns.
            Do(() => alert.SetResult(yes));
            return alert;
        }
    }

    // Each test: a fresh device folder, a fresh server on config.xml's address, the app's statics as at start
    public abstract class AppTest : IDisposable
    {
        protected readonly Ui Ui;
        protected readonly string DeviceDir;
        Microsoft.AspNetCore.Builder.WebApplication server;
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;

        protected AppTest()
        {
            // Each test gets a new folder, so files one test saves never reach the next.
            DeviceDir = Path.Combine(Path.GetTempPath(), "imp-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DeviceDir);
            Environment.SetEnvironmentVariable("IMP_DEVICE_DIR", DeviceDir);
            // Tests clear this variable to simulate a GPS that is turned off.
            Environment.SetEnvironmentVariable("IMP_GPS", "31.95,35.91");
            Environment.SetEnvironmentVariable("IMP_SERVER_DIR", Path.Combine(DeviceDir, "server"));
            StartServer();
            // Synchronized because the app writes from the UI thread and from thread-pool
            // continuations.
            Console.SetOut(TextWriter.Synchronized(output));
            DependencyService.Register<IGPS, GetLocation.Droid.CheckEnableGPS>();
            typeof(Forms).GetProperty("Context").SetValue(null, new Android.App.Activity());   // as MainActivity's Forms.Init gives it
            // These statics outlive a single App, so each test resets them to the values the app
            // starts with.
            App.SystemLang = "1"; App.HeaderIcon = "-1"; App.LoginImage = "-1"; App.SesstionNow = -1;
            App.AdditionalString = ""; App.AdditionalBoferLogin = ""; App.RunTransactionLocation = false;
            App.IsPasswordExpared = false; App.QrData = ""; App.Base64 = "";
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;   // LoginPage sets the user's culture process-wide
            // Ui is created last. Its constructor sets Device.PlatformServices and subscribes to
            // alerts, which must win over anything set above.
            Ui = new Ui();
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // Without this, this test's Ui would keep collecting alerts sent during later tests.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Ui, "Xamarin.SendAlert");
            server.StopAsync().Wait();
            ((IDisposable)server).Dispose();
        }

        protected string Output { get { return output.ToString(); } }
        protected void StopServer() { server.StopAsync().Wait(); }   // the server stops answering (time-outs)
        /// <summary>
        /// The port is fixed, which is why the assembly turns off parallel test runs.
        /// </summary>
        protected void StartServer() { server = ImpServer.Program.Start("http://127.0.0.1:5080", Path.Combine(AppContext.BaseDirectory, "data.json")); }
        protected static ImpServer.ImpData Server { get { return ImpServer.Program.Data; } }

        // The page on top, as the phone shows it
        protected Page Top
        {
            get
            {
                var app = Application.Current;
                var modal = app.MainPage.Navigation.ModalStack;
                // The top modal page comes first, otherwise MainPage. Navigation pages and
                // master-detail pages are then descended, and the master is chosen only when it is
                // presented.
                var page = modal.Count > 0 ? modal[modal.Count - 1] : app.MainPage;
                while (true)
                {
                    if (page is NavigationPage nav) page = nav.CurrentPage;
                    else if (page is MasterDetailPage md) page = md.IsPresented ? md.Master : md.Detail;
                    else return page;
                }
            }
        }

        // The element and everything under it that is shown
        protected static IEnumerable<Element> All(Element e)
        {
            // An invisible element hides its whole subtree, so its texts do not count as shown.
            if (e is VisualElement v && !v.IsVisible) return Enumerable.Empty<Element>();
            return new[] { e }.Concat(e.LogicalChildren.SelectMany(All));
        }

        // The texts of the labels and buttons on the page on top
        protected List<string> Shown()
        {
            return Ui.Get(() => All(Top).Select(x => x is Label l ? l.Text : x is Button b ? b.Text : null).Where(s => s != null).ToList());
        }

        protected T On<T>(Func<T, bool> which) where T : Element
        {
            var found = Ui.Get(() => All(Top).OfType<T>().FirstOrDefault(which));
            Assert.True(found != null, "no such " + typeof(T).Name + " on " + Ui.Get(() => Top.GetType().Name));
            return found;
        }

        // A list item is selected, anything else is tapped, as the finger does
        protected void Choose(string text)
        {
            var label = On<Label>(l => l.Text == text);
            // This walks up the parents to the enclosing Cell. The result is null when the label
            // is not in a list.
            var cell = Ui.Get(() => { Element e = label; while (e != null && !(e is Cell)) e = e.Parent; return (Cell)e; });
            // Setting the item selects the row, as a finger on it would.
            if (cell != null) Ui.Do(() => ((ListView)cell.Parent).SelectedItem = cell.BindingContext);
            else Tap(label);
        }

        protected void Press(string text) { var button = On<Button>(b => b.Text == text); Ui.Do(() => button.SendClicked()); }
        protected void Ok() { Tap(Find<Label>("okLabel")); }

        protected T Find<T>(string name) where T : Element
        {
            return Ui.Get(() => Top.FindByName<T>(name));
        }

        protected void Type(string name, string text) { Ui.Do(() => Top.FindByName<Entry>(name).Text = text); }
        protected void Click(string name) { Ui.Do(() => Top.FindByName<Button>(name).SendClicked()); }

        // Taps the view (or the nearest ancestor) that has a tap gesture
        protected void Tap(View view)
        {
            Ui.Do(() =>
            {
                Element e = view;
                // The view or one of its ancestors must carry a tap gesture.
                while (!(e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                    e = e.Parent;
                var target = (View)e;
                target.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(target);
            });
        }

        // Starts the app as the device does (App, then OnStart)
        protected App Start()
        {
            App app = null;
            Ui.Do(() => { app = new App(); Application.Current = app; app.SendStart(); });
            return app;
        }

        // From the home page: its sign-in item, then LoginPage's form
        protected void LogIn(string user, string password)
        {
            Choose("تسجيل الدخول");
            Type("username", user); Type("butPassword", password); Click("LoginButton");
        }

        // Start, log in, then on to the main menu (welcome or default service page)
        protected void SignIn(string user, string password)
        {
            Start();
            LogIn(user, password);
            // A user with a welcome page confirms it with its OK button. Otherwise the okLabel is
            // tapped.
            if (Top is IMPClient_V1._0.Views.ExtraMenu.WelcomePage) Press("OK");
            else Ok();
            Assert.IsType<IMPClient_V1._0.Views.Services.MainMenuPage>(Top);
        }
    }
}
