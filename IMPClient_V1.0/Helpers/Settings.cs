using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace IMPClient_V1._0.Helpers
{
    /*
     * values kept on the device between runs (Plugin.Settings)
     * */
    public static class Settings
    {
        private static ISettings AppSettings => CrossSettings.Current;

        public static string EnableForgatePassword
        {
            get { return AppSettings.GetValueOrDefault("EnableForgatePassword", ""); }
            set { AppSettings.AddOrUpdateValue("EnableForgatePassword", value); }
        }
        public static string EnableSaveUserName
        {
            get { return AppSettings.GetValueOrDefault("EnableSaveUserName", ""); }
            set { AppSettings.AddOrUpdateValue("EnableSaveUserName", value); }
        }
        public static string EnableRegisterNewUser
        {
            get { return AppSettings.GetValueOrDefault("EnableRegisterNewUser", ""); }
            set { AppSettings.AddOrUpdateValue("EnableRegisterNewUser", value); }
        }
        public static bool IsSaveUseranme
        {
            get { return AppSettings.GetValueOrDefault("IsSaveUseranme", false); }
            set { AppSettings.AddOrUpdateValue("IsSaveUseranme", value); }
        }
        public static string UserName
        {
            get { return AppSettings.GetValueOrDefault("UserName", ""); }
            set { AppSettings.AddOrUpdateValue("UserName", value); }
        }
    }
}
