/*
 * Shows one user's profile, with a second tab holding a list that only opens on the user's own
 * profile. The constructor builds the layout helpers, PageLib0 and ProfileLib0, and opens on the
 * settings tab. Ini or Beg then loads the Users and Chat_Message rows into ProfileA and
 * ProfileCountA. Beg fills the labels and images from those rows, and LabelSet chooses the action
 * buttons. The buttons depend on whether UserId matches App.UserId: the own profile gets a
 * Settings button, any other profile gets contact, message and video buttons.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;

namespace Local
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : ContentPage
	{
		/// <summary>
		/// Stays true until Ini or Beg runs, so the load in Ini happens at most once, and a direct
		/// Beg call also stops a later one.
		/// </summary>
		public bool IniF = true;
		/// <summary>
		/// Set once App.SettingsA[0, 3] is non-empty, so the blur for a non-modal page is added on
		/// only one appearance.
		/// </summary>
		public bool OnAppearingF = false;
		/// <summary>
		/// Compared with App.UserId throughout to decide between own-profile and other-profile
		/// behaviour.
		/// </summary>
		public string UserId;
		public const int ProfileZ = 12;
		public const int ProfileCountZ = 4;
		private Plugin.Media.Abstractions.MediaFile[] MediaFile0 = new Plugin.Media.Abstractions.MediaFile[2];
		public PageLib PageLib0;
		public ProfileLib ProfileLib0;

		public ProfilePage(string ModalF)
		{
			InitializeComponent();
			App.ProfileModalF = ModalF;
			// The safe-area top inset is passed only on iOS when the version string converts to 11
			// or more; every other case passes 0.
			App.PageOnAppearing(this, Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(DeviceInfo.VersionString) >= 11 ? On<iOS>().SafeAreaInsets().Top : 0, NewMainImage, NewNoteImage, TabbarGrid);
			PageLib0 = new PageLib(PageGrid, ListListView, MenuStackLayout, CloseStackLayout, BackStackLayout, BlurStackLayout, TabGrid, TabbarGrid, TabLabel0, TabBoxView0, TabLabel1, TabBoxView1, null, null, TabStackLayout, 200, BlurStackLayout, App.HeightTitleTab, null, 0);
			ProfileLib0 = new ProfileLib(PageLib0, ListListView);
			// PageLib0 must exist before TabSettingsSet, which calls PageLib0.TabSet.
			PageLib0.BackSet();
			TabSettingsSet();
			// A modal page ("m") adds the blur here, while a non-modal one ("n") waits for
			// OnAppearing1. The negative top margin lifts the blur under the status bar.
			if (ModalF == "m")
			{
				AppLib.BlurStackLayoutAdd(BlurStackLayout, (int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab, (string)App.SettingsA[21, 3]);
				BlurStackLayout.Margin = new Thickness(0, -App.Top, 0, 0);
				ListViewMargin(true);
			}
			ListListView.On<iOS>().SetRowAnimationsEnabled(false);
			// Both the scroll view and the list report positions to PageLib0.ItemAppearing, with
			// different second arguments.
			ProfileScrollView.Scrolled += Scrolled;
			ListListView.ItemAppearing += ItemAppearing;
			this.BindingContext = this;
		}

		protected override void OnAppearing() { OnAppearing1(); }
		/// <summary>
		/// Public and calls base.OnAppearing itself, so it repeats the full appearance setup when
		/// invoked directly.
		/// </summary>
		public void OnAppearing1()
		{
			base.OnAppearing();
			App.PageOnAppearing(this, Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(DeviceInfo.VersionString) >= 11 ? On<iOS>().SafeAreaInsets().Top : 0, NewMainImage, NewNoteImage, TabbarGrid);
			// Only the top margin is replaced, with App.BottomMargin; the left, right and bottom
			// margins are kept.
			TabbarGrid.Margin = new Thickness(TabbarGrid.Margin.Left, App.BottomMargin, TabbarGrid.Margin.Right, TabbarGrid.Margin.Bottom);
			PageLib0.BackSet();
			PageLib0.TitleSet("t");

			if (!OnAppearingF && (string)App.SettingsA[0, 3] != "")
			{				
				OnAppearingF = true;
				if (App.ProfileModalF == "n")
				{
					AppLib.BlurStackLayoutAdd(BlurStackLayout, (int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab, (string)App.SettingsA[21, 3]);
					BlurStackLayout.Margin = new Thickness(0, -App.Top, 0, 0);
					ListViewMargin(true);
				}
			}
		}
		private void ListViewMargin(bool OnOffF)
		{
			// The profile stack and the list are both pulled up by the same total; for example,
			// Top 44.5, navbar 44 and tab 40 give -(44 + 44 + 40) = -128, since the cast drops the
			// fraction.
			ProfileStackLayout.Margin = new Thickness(0, -((int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab), 0, 0);
			ListListView.Margin = new Thickness(0, -((int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab), 0, 0);
		}

		public void Ini()
		{
			// Waits for App.DelayF, then loads the signed-in user's own profile once.
			if (App.DelayF && IniF)
			{
				IniF = false;
				TabSettingsSet();
				PageLib0.TitleSet("t");
				Beg(App.UserId);
			}
		}
		public void Scrolled(Object Sender, ScrolledEventArgs e)
		{
			// Scroll offset is bucketed in 20-pixel steps, so ScrollY 45 gives 2.25, truncated to
			// 2.
			double ScrollPosition = ProfileScrollView.ScrollY / 20;
			PageLib0.ItemAppearing((int)ScrollPosition, 10);
		}
		public void ItemAppearing(Object Sender, ItemVisibilityEventArgs e)
		{
			// The item must be an Event. IndexOf gives -1 when the item is not in
			// ProfileLib0.List.
			int ItemPosition = ProfileLib0.List.IndexOf((Event)e.Item);
			PageLib0.ItemAppearing(ItemPosition, 3);
		}

		/// <summary>
		/// Both data sets are awaited before any label is filled, so every field reads the freshly
		/// fetched rows, using the value held in column 3.
		/// </summary>
		public async void Beg(string UserId)
		{
			this.UserId = UserId;
			IniF = false;
			await SettingsGet(UserId);

			User0.Text = (string)ProfileA[0, 3];
			Name.Text = (string)ProfileA[1, 3] + " " + (string)ProfileA[2, 3];
			Company.Text = (string)ProfileA[3, 3];
			School.Text = (string)ProfileA[4, 3];
			Place.Text = (string)ProfileA[5, 3] + " " + (string)ProfileA[6, 3] + " " + (string)ProfileA[7, 3];
 			Bio.Text = (string)ProfileA[8, 3];
			// Counts are parsed to int and then formatted by StrComma.
			CountHeartReceive.Text = Lib.Lib.StrComma(Lib.Lib.ConvertIntString((string)ProfileA[11, 3]));
			CountView.Text = Lib.Lib.StrComma(Lib.Lib.ConvertIntString((string)ProfileCountA[0, 3]));
			CountMessage.Text = Lib.Lib.StrComma(Lib.Lib.ConvertIntString((string)ProfileCountA[1, 3]));
			CountPhoto.Text = Lib.Lib.StrComma(Lib.Lib.ConvertIntString((string)ProfileCountA[2, 3]));
			// The image block is shown when either image name is present. Otherwise a spacer takes
			// the title height.
			if ((string)ProfileA[9, 3] != "" || (string)ProfileA[10, 3] != "")
			{
				ProfileImageStackLayout.IsVisible = true;
				MarginStackLayout.IsVisible = false;
				string ImageUrl = Constants.UrlAwsSettings + "/" + (string)ProfileA[9, 3];
				// The source is set only when it is null or its text differs from "Uri: " plus the
				// new URL, so an unchanged image is not assigned again.
				if (ProfileImage0.Source == null || ProfileImage0.Source.ToString() != "Uri: " + ImageUrl) { ProfileImage0.Source = ImageUrl; }
				ImageUrl = Constants.UrlAwsSettings + "/" + (string)ProfileA[10, 3];
				if (ProfileImage1.Source == null || ProfileImage1.Source.ToString() != "Uri: " + ImageUrl) { ProfileImage1.Source = ImageUrl; }
				ListViewMargin(true);
			}
			else
			{
				ProfileImageStackLayout.IsVisible = false;
				MarginStackLayout.IsVisible = true;
				MarginStackLayout.Margin = new Thickness(0, App.HeightTitleNavbar + App.HeightTitleTab, 0, 0);
				ListViewMargin(false);
			}
			LabelSet();
			// The second tab label appears only on the user's own profile, matching the guard in
			// TabEventTapped.
			if (UserId == App.UserId)
				TabLabel1.IsVisible = true;
			else
				TabLabel1.IsVisible = false;
		}

		public async Task<bool> SettingsGet(string UserId)
		{
			// A null id becomes empty and single quotes are doubled for the SQL literal, so "a'b"
			// becomes "a''b".
			string UserIdSql = (UserId ?? "").Replace("'", "''");
			// ProfileA is filled before ProfileCountA. The method returns true once both calls
			// complete.
			await AppLib.Get(ProfileA, "Users", "User_Id='" + UserIdSql + "'");
			await AppLib.Get(ProfileCountA, "Chat_Message", "User_Id='" + UserIdSql + "'");
			return true;
		}

		public void ListListViewRefresh(Object sender, EventArgs e)
		{
			ProfileLib0.ListGet();
		}
		public void ListGet()
		{
			ProfileLib0.ListGet();
		}

		void LabelSet()
		{
			ChatLabel.HorizontalTextAlignment = TextAlignment.Center;
			ContactLabel.HorizontalTextAlignment = TextAlignment.Center;
			// On the own profile the contact button becomes Settings and chat and video are
			// hidden. On other profiles the contact label reflects whether LocalLib.ContactGet
			// finds a stored contact.
			if (UserId == App.UserId)
			{
				ContactFrame.BackgroundColor = Color.FromHex(App.ColorA[0, 1]);
				ContactLabel.Text = "Settings";
				ChatFrame.IsVisible = false;
				VideoFrame.IsVisible = false;
			}
			else
			{
				Contact C = LocalLib.ContactGet(UserId);
				if (C == null)
				{
					ContactFrame.BackgroundColor = App.ColorButtonGrayMedium;
					ContactLabel.Text = "+ Contact";
				}
				else
				{
					ContactFrame.BackgroundColor = Color.FromHex(App.ColorA[0, 1]);
					ContactLabel.Text = "- Contact";
				}
				ChatFrame.IsVisible = true;
				ChatFrame.BackgroundColor = Color.FromHex(App.ColorA[2, 1]);
				ChatLabel.Text = "Message";
				VideoFrame.IsVisible = true;
				VideoFrame.BackgroundColor = Color.FromHex(App.ColorA[2, 1]);
				VideoLabel.Text = "Video";
			}
		}

		void ChatTapped(System.Object Sender, EventArgs Args)
		{
			Menu.GoMessage(UserId, (string)ProfileA[0, 3]);
		}

		async void VideoTapped(System.Object Sender, EventArgs Args)
		{
			// The user id is passed wrapped in single quotes.
			await Menu.GoVideo("", "'" + UserId + "'");
		}

		async void ContactTapped(System.Object Sender, EventArgs Args)
		{
			// On the own profile this button opens settings after closing all modal pages.
			if (UserId == App.UserId)
			{
				App.BackF = "a";
				Menu.PopModalAsyncAll();
				Menu.GoSettingsModal();
			}
			else
			{
				AppLib.HapticLight();
				Contact C = LocalLib.ContactGet(UserId);
				// The button flips immediately to the opposite state, before the contact is added
				// or deleted. LabelSet at the end then re-reads the stored state.
				if (C != null)
				{
					ContactFrame.BackgroundColor = App.ColorButtonGrayMedium;
					ContactLabel.Text = "+ Contact";
				}
				else
				{
					ContactFrame.BackgroundColor = Color.FromHex(App.ColorA[0, 1]);
					ContactLabel.Text = "- Contact";
				}
				if (C == null)
				{
					// Only when no contact exists: the profile fields, with ProfileA[10, 3] as the
					// image, are sent to PlacePage0 to create one.
					await App.PlacePage0.ListAddContact("u",
						User0.Text, UserId,
						User0.Text, (string)ProfileA[10, 3],
						Name.Text, Bio.Text, Company.Text, "",
						Place.Text, School.Text);
				}
				else
				{
					App.PlacePage0.ListDeleteContact(C);
				}
				LabelSet();
			}
		}

		public async void NameMenuImageTapped(System.Object Sender, EventArgs Args)
		{
			string Action;
			if (UserId == App.UserId)
				Action = await DisplayActionSheet(null, "Cancel", null, "Share", "Copy Link");
			else
				Action = await DisplayActionSheet(null, "Cancel", null, "Share", "Copy Link", "Block", "Report");
			// Every chosen action, including Cancel, goes to DisplayActionSheet1. A false result
			// shows "Error". Block also adds the user to BlockPage0 afterwards, whatever that
			// result was.
			if (!await LocalLib.DisplayActionSheet1(Action, UserId, (string)ProfileA[0, 3], (string)ProfileA[10, 3], "", "", ""))
			{
				await DisplayAlert("", "Error", "OK");
			}
			if (Action == "Block")
			{
				App.BlockPage0.ListAdd(UserId, (string)ProfileA[0, 3]);
			}
		}

		private void MenuButtonClicked(System.Object sender, EventArgs e)
		{
			Menu.GoMenu();
		}

		private void CloseButtonClicked(System.Object sender, EventArgs e)
		{
			Menu.GoClose();
		}

		private void BackButtonClicked(System.Object sender, EventArgs e)
		{
			Menu.GoBack();
		}

		private void TabSettingsTapped(System.Object Sender, EventArgs Args)
		{
			AppLib.HapticLight();
			TabSettingsSet();
		}
		private void TabEventTapped(System.Object Sender, EventArgs Args)
		{
			AppLib.HapticLight();
			// The list tab opens only on the user's own profile. Taps on other profiles are
			// ignored apart from the haptic.
			if (UserId == App.UserId) TabEventSet();
		}

		private void PhotoButtonClicked(System.Object Sender, EventArgs Args)
		{
			Menu.GoMainNew("p","l");
		}

		private void CameraButtonClicked(System.Object Sender, EventArgs Args)
		{
			Menu.GoMainNew("c","l");
		}

		private void StartTapped(System.Object Sender, EventArgs Args)
		{
			Menu.GoMainNew("n", "l");
		}

		private void HomeButtonClicked(System.Object Sender, EventArgs Args)
		{
			Menu.GoTabbar(0);
		}
		private void MessageButtonClicked(System.Object Sender, EventArgs Args)
		{
			Menu.GoTabbar(1);
		}
		private void SearchButtonClicked(System.Object Sender, EventArgs Args)
		{
			Menu.GoTabbar(2);
		}
		private void ProfileButtonClicked(System.Object Sender, EventArgs Args)
		{
			Menu.GoTabbar(3);
		}

		public void TabSettingsSet()
		{
			PageLib0.TabSet("0");
			ProfileStackLayout.IsVisible = true;
			ListStackLayout.IsVisible = false;
		}
		public void TabEventSet()
		{
			// TabSetF is read before TabSet changes it, so the list reloads only when tab "1" was
			// already active.
			if (PageLib0.TabSetF == "1") ListGet();
			PageLib0.TabSet("1");
			ProfileStackLayout.IsVisible = false;
			ListStackLayout.IsVisible = true;
		}
	}
}
