// Stand-in for Android's app start: the entry point linked into the Droid exe; starts the MainLauncher activity on the device console.
static class Program
{
    static void Main() { Android.App.ActivityLauncher.Run(typeof(Program).Assembly); }
}
