/*
 * A modal page gets a base64 image string from MediaClass, stores it in the shared App.Base64
 * property and previews it in the Photo image. The constructor adds an OK toolbar item, applies
 * labelStyle and txtClass text to the labels, and colors the bottom menu from the configured
 * color. Every close handler pops this modal.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using IMPClient_V1._0.ViewModel;
using IMPClient.ViewModel;


namespace IMPClient_V1._0.Views.Services
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TakePhotoPage : ContentPage
	{
        MediaClass _Media = new MediaClass();

        public TakePhotoPage()
		{
			InitializeComponent ();

            //appear of OK button
            ToolbarItem tbi_table = new ToolbarItem
            {
                Text = "OK",
                Order = ToolbarItemOrder.Primary,
                Icon = "List.png"
            };
            tbi_table.Clicked += OKSelected_Clicked;
            tbi_table.AutomationId = "ListID";
            this.ToolbarItems.Add(tbi_table);

            okLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            backLabel.Style = (Style)Application.Current.Resources["labelStyle"];

            okLabel.Text = new txtClass("1").okBtn;
            backLabel.Text = new txtClass("1").backlabel;

            // The bottom menu color is read as a hex string from the config key named color.
            bottomMenu.BackgroundColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("color"));
        }
        void OKSelected_Clicked(Object sender, EventArgs e)
        {

            // PopModalAsync is not awaited, so the handler returns before the page is removed.
            Navigation.PopModalAsync();

        }

        //when browse clicked
        async void browse_Clicked(object sender, EventArgs e)
        {
            string base64 = await _Media.Browse_Photo();

            App.Base64 = base64;

            // Decoding runs inside the stream factory, so a null or malformed string fails only
            // when the image loads, after App.Base64 is already set.
            Photo.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(base64)));
        }


        //when take photo clicked
        async void TakePhoto_Clicked(object sender, EventArgs e)
        {
            string base64 = await _Media.TakePhoto();

            App.Base64 = base64;
            Photo.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(base64)));

        }

    
        //when OK clicked
        void OK_Clicked(object sender, EventArgs e)
        {

            Navigation.PopModalAsync();

        }
        //when cansel clicked
        void CansalButton_Clicked(object sender, EventArgs e)
        {

            Navigation.PopModalAsync();


        }
    }


}
