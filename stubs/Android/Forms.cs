// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init / Forms.Context and FormsAppCompatActivity, showing the application on the device console.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            if (Device.PlatformServices is Platform.Android.ConsolePlatform)
                return;
            Device.PlatformServices = new Platform.Android.ConsolePlatform();
            Platform.Android.Screen.Listen();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            application.SendStart();
        }
    }

    // Device services for Forms: the UI loop, timers, and opening links (printed)
    public class ConsolePlatform : IPlatformServices
    {
        static readonly List<Timer> timers = new List<Timer>();

        public string RuntimePlatform { get { return Device.Android; } }

        public void BeginInvokeOnMainThread(Action action) { UiLoop.Post(action); }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            bool stopped = false;
            timer = new Timer(_ => UiLoop.Post(() =>
            {
                if (stopped || callback())
                    return;
                stopped = true;
                timer.Dispose();
                lock (timers)
                    timers.Remove(timer);
            }, false), null, interval, interval);
            lock (timers)
                timers.Add(timer);
        }

        public void OpenUriAction(Uri uri) { Console.WriteLine("OPEN " + uri); }
    }
}
