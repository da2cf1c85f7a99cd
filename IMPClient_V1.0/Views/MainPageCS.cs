/*
 * Builds a slide-out menu shell. MainPageCS is a master-detail page: its detail is the main menu
 * page inside a navigation stack, and its master is MasterPageCS. MasterPageCS is a grouped list
 * of services built from cached or freshly fetched server responses and filtered by the user's
 * side-menu access data. Selecting an item writes several fields of the shared account-info array
 * and opens a modal page chosen by flag characters in the item's service key. An "OpenMenu"
 * message sent from elsewhere slides the menu open.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Work;
using FFImageLoading.Forms;


using System.Net.Http;
using IMPClient.RestClinet;
using IMPClient.Config;
using IMPClient.Model;
using FFImageLoading.Transformations;
using IMPClient;
using IMPClient_V1._0.Views.Services;
using IMPClient_V1._0.Views.ExtraMenu;
using IMPClient_V1._0;
using IMPClient_V1._0.Model;
using IMPClient.ViewModel;
namespace IMPClient.Views
{
	public class MainPageCS : MasterDetailPage
	{
		MasterPageCS masterPage;
		string[] screenKey = new string[20];
		string[] AcountInfo = new string[15];
		public MainPageCS(string[] accountInfo,bool isloaded)
		{
			masterPage = new MasterPageCS(accountInfo, isloaded);
			// This keeps a reference to the caller's array, not a copy. The master page holds the
			// same array, so writes made in OnItemSelected are visible to it and to every page
			// opened with it.
			AcountInfo = accountInfo;
			Master = masterPage;
			var mainMenuPage = new IMPClient_V1._0.Views.Services.MainMenuPage(accountInfo, false);
			NavigationPage.SetHasNavigationBar(mainMenuPage, false);
			Detail = new NavigationPage(mainMenuPage);

			// Any sender that publishes "OpenMenu" with an EventArgs payload opens the master
			// pane.
			MessagingCenter.Subscribe<EventArgs>(this, "OpenMenu", args =>
			{

				IsPresented = true;

			}, null);

			masterPage.ListView.ItemSelected += OnItemSelected;
		}

		/// <summary>
		/// Runs on every selection change, including the null selection caused by clearing
		/// SelectedItem at the end, which the null check ignores.
		/// </summary>
		async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as MasterPageItem;
			if (item != null)
			{
				RestClient_API client = new RestClient_API();
				client.setUrl(AcountInfo[2]);

				// Index 5 must be set before UrlParameters is built, because the query string
				// reads it as the ServiceID.
				AcountInfo[5] = item.key;

				var UrlParameters = "?ServiceID=" + AcountInfo[5] + "&Username=" + AcountInfo[0] + "&CustomerID=" + AcountInfo[3] + "&AccountID=" + AcountInfo[6] + "&LangID=" + AcountInfo[4];

				AcountInfo[9] = "95";

				AcountInfo[7] = item.ServiceKey;

				AcountInfo[10] = item.Title;

				// Only the first matching flag is used; the checks run in the order of positions
				// 1, 3, 5, 7, then 8 to 10. For example, a key whose characters at positions 1 and
				// 3 are both '1' opens only FirstServiceParamaterPagae. The key must be long
				// enough for every index the chain reaches, or the indexer throws.
				if (item.ServiceKey[1].Equals('1'))
				{
					await Navigation.PushModalAsync(new FirstServiceParamaterPagae(AcountInfo));
				}
				else if (item.ServiceKey[3].Equals('1'))
				{
					await Navigation.PushModalAsync(new AcountPage(AcountInfo));
				}
				else if (item.ServiceKey[5].Equals('1'))
				{
					await Navigation.PushModalAsync(new SecondInputParameters(AcountInfo));
				}
				else if (item.ServiceKey[7].Equals('1'))
				{

					var UrlTo = "ServiceID=" + AcountInfo[5] + "&Username=" + AcountInfo[0] + "&CustomerID=" + AcountInfo[3] + "&AccountID=" + AcountInfo[6] + "&LangID=" + AcountInfo[4];

					// Strips the JSON wrapper around the "d" value and splits the remaining text
					// on commas. "00" in the first field counts as success, and the second field
					// goes to the receipt page. On any other code, no page opens.
					string[] ResultArray = (await client.PostAsync(new CustomJsonClass().GetJsonReguset(AcountInfo, null), "Payment.aspx/Payment")).Replace("{\"d\":\"", "").Replace("\"}", "").Split(',');
					if (ResultArray[0].Equals("00"))
					{
						AcountInfo[14] = UrlTo;
						await Navigation.PushModalAsync(new ReceiptPage(ResultArray[1], 1, AcountInfo));
					}
				}
				else if (item.ServiceKey[8].Equals('1') || item.ServiceKey[9].Equals('1') || item.ServiceKey[10].Equals('1'))
				{
					// The base address comes from the config value keyed by AccountInfo[2],
					// followed by the item's key2 and the query string built above. AccountInfo[4]
					// is passed as the language.
					await Navigation.PushModalAsync(new WebViewPage(new ConfigClass().GetKey(AcountInfo[2]) + item.key2 + UrlParameters, AcountInfo[4]));

				}

				// Clearing the selection lets the same item fire ItemSelected again. Setting
				// IsPresented to false closes the menu after the modal page has been pushed.
				masterPage.ListView.SelectedItem = null;

				IsPresented = false;
			}
		}
	}

	/// <summary>
	/// Side menu page. It exposes its ListView so MainPageCS can handle selections, and it fills
	/// the list asynchronously through GetData.
	/// </summary>
	public class MasterPageCS : ContentPage
	{
		public ListView ListView { get { return listView; } }

		ListView listView;
		string[] arrayResponse;
		string[] arrayResponseServices;

		StackLayout[] stack = new StackLayout[100];
		List<SubMenuItemData> db = new List<SubMenuItemData>();
		string[] key = new string[100];
		string[] key2 = new string[100];
		string[] AccountInfo = new string[15];
		List<SubMenuItem> MainMenuItem;

		bool isloaded;
		int LangID;
		/// <summary>
		/// LangID 1 selects English labels throughout; any other value selects the Arabic text.
		/// </summary>
		public MasterPageCS(string[] accountInfo, bool isloaded)
		{	LangID =Convert.ToInt32( accountInfo[4]);
			this.isloaded = isloaded;
			AccountInfo = accountInfo;
			listView = new ListView {
				IsGroupingEnabled = true,
				GroupHeaderTemplate = new DataTemplate(() =>
				{
						StackLayout stackLayout = new StackLayout
						{
							Padding = new Thickness(0, 0, 10, 0)
						};

                    Label label = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Start


                    };

						label.SetBinding(Label.TextProperty, "Heading");
						label.TextColor = Color.FromHex(new ConfigClass().GetKey("MasterDetailsTitleTextColor"));
						// An empty config value falls back to 18. A non-empty value must parse as
						// an integer, or the template throws when a header is created.
						label.FontSize = string.IsNullOrEmpty(new ConfigClass().GetKey("MasterDetailsTitleFontsize")) ? 18 : int.Parse(new ConfigClass().GetKey("MasterDetailsTitleFontsize"));


					
						stackLayout.Children.Add(label);



						return new ViewCell { View = stackLayout };
				}),
				ItemTemplate = new DataTemplate(() =>
				{


					var grid = new Grid{
						Padding = new Thickness(5, 10)
					};
					// Column 0 stretches for the title, and column 1 is a fixed 30 units for the
					// icon.
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                    Image image = new Image();
					image.SetBinding(Image.SourceProperty, "IconSource");

                    Label label = new Label
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand


                    };
						label.SetBinding(Label.TextProperty, "Title");
						label.TextColor = Color.FromHex(new ConfigClass().GetKey("MasterDetailsSubTitleTextColor"));
						label.FontSize = string.IsNullOrEmpty(new ConfigClass().GetKey("MasterDetailsSubTitleFontsize")) ? 16 : int.Parse(new ConfigClass().GetKey("MasterDetailsSubTitleFontsize"));
					label.HorizontalTextAlignment = TextAlignment.Start;
					label.VerticalTextAlignment = TextAlignment.Center;
					StackLayout stackLayout = new StackLayout();
					
						stackLayout.Children.Add(label);
						BoxView boxLine = new BoxView
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							HeightRequest = 1,
							BackgroundColor = Color.Red
						};
						stackLayout.Children.Add(boxLine);
						image.Margin = new Thickness(0, 0, 3, 0);
						// The image goes in column 1, row 0. The label, added without a position,
						// lands in column 0, row 0.
						grid.Children.Add(image, 1, 0);
						grid.Children.Add(label);

						return new ViewCell { View = grid };
				}),
				SeparatorVisibility = SeparatorVisibility.None
			};
		
			// Because GetData is async void, the constructor continues building the header and the
			// logout button while it awaits. The list stays empty until ItemsSource is assigned.
			GetData (accountInfo[0],accountInfo[1]);

			IconImageSource = "hamburger.png";
			Title = "Personal Organiser";

			Padding = new Thickness (0, 0, 0, 0);
	
			StackLayout headerStackLayout = new StackLayout{
				Padding = new Thickness(10, 10, 10, 20),
				BackgroundColor = Color.FromHex(new ConfigClass().GetKey("MasterDetailsHeaderBackgroundColor")),
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			var HeadHight = new ConfigClass().GetKey("MasterDetailsHeaderScreenhightPrasantage");
			// The header height is a percentage of the screen height. For example, a screen height
			// of 800 with a config value of "25" gives 200, which makes the avatar 100 by 100.
			float HeaderHight = App.Screenhight * (float.Parse(HeadHight) / 100f);
			headerStackLayout.HeightRequest = HeaderHight;
			var imageUser = "";
			if (!string.IsNullOrEmpty(App.AdditionalString))
			{
				var additionalData = (App.AdditionalString).Split(',');
				if (additionalData[0].Equals("00"))
				{
					if (!string.IsNullOrEmpty(additionalData[1]))
					{
						// AdditionalString is expected to look like "00,payload". The avatar path
						// is the second '#'-separated part of the second '$'-separated section of
						// that payload.
						imageUser = additionalData[1].Split('$')[1].Split('#')[1];
					}
				}
			}

			CachedImage img =new CachedImage{
				DownsampleToViewSize = true,

				Transformations =  {
				new GrayscaleTransformation(),
				new CircleTransformation()
				}
			} ;
				// The server root is looked up indirectly: the "urlMode" config value names
				// another config key, whose value is prefixed to the avatar path.
				img.Source = ImageSource.FromUri(new Uri(new ConfigClass().GetKey(new ConfigClass().GetKey("urlMode")) +imageUser));



				img.WidthRequest = (HeaderHight / 2);
				img.HeightRequest = (HeaderHight / 2);
				img.VerticalOptions = LayoutOptions.EndAndExpand;
				img.HorizontalOptions = LayoutOptions.CenterAndExpand;
			Label userLable =new Label ();
				userLable.HorizontalTextAlignment = TextAlignment.Start;
				userLable.Text = App.FullName+"\n ("+App.UserName+")";
				userLable.TextColor = Color.FromHex(new ConfigClass().GetKey("MasterDetailsHeaderTextColor"));
				userLable.HorizontalTextAlignment = TextAlignment.Center;
				userLable.HorizontalOptions = LayoutOptions.CenterAndExpand;
				headerStackLayout.Children.Add(img);
				headerStackLayout.Children.Add(userLable);

			StackLayout logutStackLayout = new StackLayout();
			Button logoutButton = new Button();
			logoutButton.Text = LangID==1?"Logout": "تسجيل خروج";
			logoutButton.TextColor = Color.FromHex(new ConfigClass().GetKey("MasterDetailsHeaderTextColor"));
			logoutButton.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("MasterDetailsHeaderBackgroundColor"));
			logoutButton.Clicked += Logout_Clicked;
			logutStackLayout.Children.Add(logoutButton);


			var stackLayout = new StackLayout{
				BackgroundColor = Color.FromHex(new ConfigClass().GetKey("MasterDetailsBodyBackgroundColor"))
			};
			stackLayout.Children.Add(headerStackLayout);
			stackLayout.Children.Add(listView);
			stackLayout.Children.Add(logutStackLayout);
			Content = stackLayout;
		}
		/// <summary>
		/// The two string arguments are only used when the responses are fetched. With isloaded
		/// true, the responses cached on App are reused. Any exception is swallowed, and in the
		/// outer case ItemsSource is never assigned.
		/// </summary>
		async void GetData (string user,string pass)
		{
			try{
				List<MasterPageItemList> menuGroups = new List<MasterPageItemList>();
				RestClient_API client = new RestClient_API();
				client.setUrl(AccountInfo[2]);
				
				if (isloaded) 
				{
					arrayResponse =App.MainMenuResponse.Split(',');
				}
				else
				{
					// The cached menu response is cleared before the request. A failed fetch
					// therefore leaves it empty rather than stale.
					App.MainMenuResponse ="";
					var response = await client.GetMenuData (1, "", user, pass);
					App.MainMenuResponse = response;
					arrayResponse =response.Split(',');

				}

				// Both responses use "status,payload", where the status "00" means success. If
				// either status differs, the list is set to no groups.
				if (arrayResponse [0].Equals ("00")) 
				{
					MainMenuItem = new ConvertResponse ().GetSubMenuItem (arrayResponse[1]);

					if (isloaded) 
					{

							arrayResponseServices =App.ServicesResponse.Split(',');
					}
					else
					{
						App.ServicesResponse ="";
						var response2 = await client.GetServiceData(13,user, pass);

						App.ServicesResponse = response2;
						arrayResponseServices =response2.Split(',');

					}



					if (arrayResponseServices[0].Equals("00"))
					{
						try{
							// A failure inside this block is caught here. The groups built before
							// the exception are still assigned to the list below.
							db = new ConvertResponse().GetSubMenuItemData(arrayResponseServices[1]);

							var SideMenuData = new List<SideMenuModel>();
							if (!string.IsNullOrEmpty(App.AdditionalString))
							{
								var additionalData = (App.AdditionalString).Split(',');
								if (additionalData[0].Equals("00"))
								{
									if (!string.IsNullOrEmpty(additionalData[1]))
									{
										SideMenuData = new ConvertResponse().GetSideMenuData(additionalData[1].Split('$')[0]);

									}
								}
							}


								foreach (SubMenuItem item in MainMenuItem)
								{
									// With no side-menu access data, the loop exits at once and no
									// groups are shown.
									if(SideMenuData.Count==0)
									{
										break;
									}
									// The side-menu entries whose MenuID equals this main menu key
									// decide which services the user may see in this group.
									var subItems = SideMenuData.FindAll(id => id.MenuID.Equals(item.key));
									if(subItems.Count==0)
									{
										continue;
									}

									MasterPageItemList master = new MasterPageItemList();
										master.Heading = LangID==1? item.LabelNameEN :item.LabelNameAR;



										// A service is kept only if its parent key is this menu's
										// key and its key appears as a ServieID among the user's
										// side-menu entries.
										var subMenu = (db.FindAll(x => x.perantkey.Equals(item.key) && (
									                subItems.Exists(sub => sub.ServieID.Equals(x.key))))); // user access

								

										foreach (var Subitem in subMenu)
										{
							                
												// The match is guaranteed here, because subMenu was
												// filtered on the same condition. An icon value of
												// "-1" means the entry's IconPath is used instead.
												var side = (subItems.Find(S => S.ServieID.Equals(Subitem.key)));

												master.Add(new MasterPageItem()
												{
													Title = LangID == 1 ? Subitem.LabelNameEN : Subitem.LabelNameAR,
													ServiceKey = Subitem.screenkey,
													IconSource = side.IconIamge.Equals("-1")? side.IconPath:side.IconIamge,
									                key = Subitem.key,
									                key2 = Subitem.key2
												});



										}
									// The group is added even if no services passed the filter,
									// which leaves a heading with no items.
									menuGroups.Add(master);
								}

							
						} catch(Exception) {}
					}

				}



				listView.ItemsSource = menuGroups;

			}
			catch(Exception)
				{}


	
		}
		void Logout_Clicked (object sender, EventArgs e)
		{
			// Logout is delegated to ConvertResponse, with the language index parsed again from
			// AccountInfo[4].
			new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));

		}

	}



}
