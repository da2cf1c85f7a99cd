using IMPClient.Config;
using IMPClient.Model;
using IMPClient.ViewModel;
using IMPClient_V1._0.Views.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace IMPClient_V1._0.Views.ExtraMenu
{
    public class WelcomePage : ContentPage
    {
        string[] AccountInfo;
        List<WelcomePageModel> Items = new List<WelcomePageModel>();

        public WelcomePage(string loginResponse, string[] accountInfo)
        {
            // The caller's array is the same object, so the slots set below are seen by the caller
            // too.
            AccountInfo = accountInfo;
            string[] welcome = loginResponse.Split(',');
            // The login answer needs at least 41 comma fields: [36] feeds slot 3 (the CustomerID
            // that getCredintials sends) and [40] feeds slot 4, the language.
            AccountInfo[3] = welcome[36];
            AccountInfo[4] = welcome[40];
            // Slot 2 falls back to the configured URL mode when the caller left it empty.
            if (string.IsNullOrEmpty(AccountInfo[2]))
                AccountInfo[2] = new ConfigClass().GetKey("urlMode");
            App.FullName = welcome[2];
            App.Tel = welcome[3];
            App.UserName = AccountInfo[0];

            AddLine("user.png", t => t.welcomeLabel + " " + welcome[2]);
            AddLine("username.png", t => t.UserName + " " + AccountInfo[0]);
            AddLine("phone.png", t => t.Tel + " " + welcome[3]);
            AddLine("calendar.png", t => t.LastVist + " " + welcome[4]);
            AddLine("version.png", t => t.CurrentVertion + " " + welcome[5]);

            ListView listView = new ListView { HasUnevenRows = true, VerticalOptions = LayoutOptions.FillAndExpand };
            // Slot 4 is the language taken from the server: "1" picks the English cell, and any
            // other value the Arabic cell.
            if (AccountInfo[4].Equals("1"))
                listView.ItemTemplate = new DataTemplate(typeof(WelcomeCustomCell));
            else
                listView.ItemTemplate = new DataTemplate(typeof(WelcomeCustomCellAr));
            listView.ItemsSource = Items;

            Button okButton = new Button { Text = new txtClass(AccountInfo[4]).okBtn };
            okButton.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            okButton.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            okButton.Clicked += Ok_Clicked;

            StackLayout stack = new StackLayout { Padding = new Thickness(10) };
            stack.Children.Add(listView);
            stack.Children.Add(okButton);
            Content = stack;
        }

        void AddLine(string icon, Func<txtClass, string> text)
        {
            // Both languages are built for every line so the chosen cell template can show either
            // one.
            Items.Add(new WelcomePageModel { imageIcon = icon, LabelNameEN = text(new txtClass("1")), LabelNameAR = text(new txtClass("2")) });
        }

        // On to the main menu as LoginPage goes there
        private void Ok_Clicked(object sender, EventArgs e)
        {
            // MainMenuWithMasterDetails "1" opens the master-detail page. Any other value opens a
            // plain main menu without a navigation bar.
            if (new ConfigClass().GetKey("MainMenuWithMasterDetails").Equals("1"))
            {
                Application.Current.MainPage = new IMPClient.Views.MainPageCS(AccountInfo, false);
            }
            else
            {
                var page = new MainMenuPage(AccountInfo, false);
                NavigationPage.SetHasNavigationBar(page, false);
                Application.Current.MainPage = new NavigationPage(page);
            }
        }
    }
}
