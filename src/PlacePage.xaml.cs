/*
 * Shows one of four lists under a header of chips and a three-tab strip: nearby users, saved
 * places, the user's contacts, or the phone's address book for invitations. All views are built in
 * code. ListGet is the single path for switching lists. It records the choice in ContactPlaceF,
 * closes the search, resets the chips and awaits the matching loader, and it binds the result only
 * if no later call has changed ContactPlaceF in the meantime. Places and contacts are kept in
 * memory and in Settings, are read again from the user's Users row while PlaceListF or
 * ContactListF is "0", and are written back through ListWrite after every change. Row selection
 * drives the Message, Video and Group chips through Select, and a text search overlays a results
 * list whose picked entry becomes a new place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Contacts;
using Plugin.Contacts.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Plugin.InAppBilling;
using Plugin.FirebasePushNotification;
using Newtonsoft.Json;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using System.Security.Cryptography;
using System.Web;
using Xamarin.Essentials;

namespace Local
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlacePage : ContentPage
    {
        /// <summary>
        /// Six rows: 0 and 4 and 5 start at height 0, row 1 holds the blur layer and the header,
        /// row 2 the tabs, row 3 the list or the search results, row 4 the tab bar and row 5 the
        /// wait image.
        /// </summary>
        private Grid PageGrid;
        private StackLayout ListStackLayout;
        private ListView ListListView;
        /// <summary>
        /// Added to row 1 before the header, so the header's buttons and chips draw on top of it.
        /// </summary>
        private StackLayout BlurStackLayout;
        private StackLayout MenuStackLayout;
        private Frame MenuFrame;
        private Image MenuButton;
        private StackLayout CloseStackLayout;
        private Image CloseButton;
        private StackLayout BackStackLayout;
        private Image BackButton;
        private StackLayout SearchbarStackLayout;
        /// <summary>
        /// Exactly one of the Here, Place and Contact chip groups is visible at a time, chosen by
        /// LabelSet from ContactPlaceF.
        /// </summary>
        private StackLayout HereLabelStackLayout;
        private StackLayout HereVideoStackLayout;
        private Frame HereVideoFrame;
        private CenterLabel HereVideoLabel;
        private StackLayout HereMessageStackLayout;
        private Frame HereMessageFrame;
        private CenterLabel HereMessageLabel;
        private StackLayout PlaceLabelStackLayout;
        private StackLayout PlaceMessageStackLayout;
        private Frame PlaceMessageFrame;
        private CenterLabel PlaceMessageLabel;
        private StackLayout SearchStackLayout;
        private Frame SearchFrame;
        private Label SearchLabel;
        private StackLayout NewStackLayout;
        private Frame NewFrame;
        private Label NewLabel;
        private StackLayout ContactLabelStackLayout;
        private StackLayout GroupStackLayout;
        private Frame GroupFrame;
        private CenterLabel GroupLabel;
        private StackLayout ContactVideoStackLayout;
        private Frame ContactVideoFrame;
        private CenterLabel ContactVideoLabel;
        private StackLayout ContactMessageStackLayout;
        private Frame ContactMessageFrame;
        private CenterLabel ContactMessageLabel;
        private StackLayout ContactInviteStackLayout;
        private Frame ContactInviteFrame;
        private CenterLabel ContactInviteLabel;
        private StackLayout ContactNewStackLayout;
        private Frame ContactNewFrame;
        private CenterLabel ContactNewLabel;
        private StackLayout TabStackLayout;
        private Grid TabGrid;
        /// <summary>
        /// Tab labels and underline boxes for columns 0, 1 and 2; they are handed to PageLib0,
        /// which marks the active tab.
        /// </summary>
        private Label TabLabel0;
        private Label TabLabel1;
        private Label TabLabel2;
        private BoxView TabBoxView0;
        private BoxView TabBoxView1;
        private BoxView TabBoxView2;
        private StackLayout ResultsStackLayout;
        private ListView ResultsListView;
        /// <summary>
        /// The bottom bar: column 0 holds the photo, camera and New controls, and columns 2 to 5
        /// hold the home, message, search and profile buttons.
        /// </summary>
        private Grid TabbarGrid;
        private Grid PhotoGrid;
        private Image PhotoButton;
        private Image CameraButton;
        private Label StartLabel;
        private Image HomeButton;
        private Image NewMainImage;
        private Image MessageButton;
        private Image NewNoteImage;
        private Image SearchButton;
        private Image ProfileButton;
        private Image WaitImage;

        /// <summary>
        /// InitializeComponent must run first, because the calls below receive the views it creates
        /// and would otherwise get null.
        /// </summary>
        public PlacePage()
        {
            InitializeComponent();

            // The same call is repeated on every appearance in OnAppearing1, with the safe-area
            // top current at that time.
            App.PageOnAppearing(this, SafeTop(), NewMainImage, NewNoteImage, TabbarGrid);

            // PageLib0 needs the finished views. ItemAppearing, TabSet, ListRefresh and
            // OnAppearing all act through it later.
            PageLib0 = new PageLib(PageGrid, ListListView, MenuStackLayout, CloseStackLayout, BackStackLayout, BlurStackLayout, TabGrid, TabbarGrid, TabLabel0, TabBoxView0, TabLabel1, TabBoxView1, TabLabel2, TabBoxView2, TabStackLayout, 200, BlurStackLayout, App.HeightTitleTab, null, 0);

            ListListView.HasUnevenRows = true;
            // Each row that comes into view reports its index to PageLib0.
            ListListView.ItemAppearing += ItemAppearing;

            // SearchEntry is created here, after the tree exists, and placed in the search bar,
            // which starts hidden until SearchTapped.
            SearchEntry = new Entry { Placeholder = "Search places", FontSize = 15, HorizontalOptions = LayoutOptions.FillAndExpand };
            SearchEntry.TextChanged += SearchTextChanged;
            SearchbarStackLayout.Children.Add(SearchEntry);
            ResultsListView.HasUnevenRows = true;
            // A tapped result is turned into a new place by ResultsTapped.
            ResultsListView.ItemTapped += ResultsTapped;

            // ContactPlaceF is still null here, so all three chip groups start hidden until the
            // first ListGet.
            LabelSet();
        }

        /// <summary>
        /// Builds the page in code with local helpers. OnTap wires a tap recognizer, RoundFrame and
        /// RoundButtonStackLayout make the 36-point header buttons, and ChipFrame and
        /// ChipStackLayout make the 90-wide header chips. TabLabel and TabBoxView add themselves to
        /// TabGrid, so TabGrid must exist before they run. The template selectors are stored in
        /// Resources under the two keys that ListGet looks up. The header holds the three chip
        /// groups side by side and LabelSet shows one of them. The bottom bar's home and message
        /// columns each carry a red badge image.
        /// </summary>
        private void InitializeComponent()
        {
            void OnTap(View view, EventHandler handler)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += handler;
                view.GestureRecognizers.Add(tap);
            }

            Frame RoundFrame(Image image)
            {
                return new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(3),
                    HasShadow = false,
                    CornerRadius = 18,
                    BackgroundColor = Color.White,
                    Opacity = 0.5,
                    BorderColor = Color.Transparent,
                    Content = image
                };
            }

            StackLayout RoundButtonStackLayout(Frame frame, bool isVisible, Thickness margin, EventHandler handler)
            {
                var layout = new StackLayout
                {
                    IsVisible = isVisible,
                    WidthRequest = 36,
                    HeightRequest = 36,
                    Margin = margin,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { frame }
                };
                OnTap(layout, handler);
                return layout;
            }

            Frame ChipFrame(Label label)
            {
                label.FontSize = 15;
                label.TextColor = Color.White;
                label.WidthRequest = 90;
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.VerticalTextAlignment = TextAlignment.Center;
                return new Frame
                {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 15,
                    BorderColor = Color.Transparent,
                    Content = label
                };
            }

            StackLayout ChipStackLayout(Frame frame, bool isVisible, LayoutOptions horizontalOptions, double rightMargin, EventHandler handler)
            {
                var layout = new StackLayout
                {
                    IsVisible = isVisible,
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 30,
                    HorizontalOptions = horizontalOptions,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(-2, 0, rightMargin, 0),
                    Padding = new Thickness(0),
                    Children = { frame }
                };
                OnTap(layout, handler);
                return layout;
            }

            Label TabLabel(string text, int column, EventHandler handler)
            {
                var label = new Label
                {
                    TextColor = Color.Silver,
                    Text = text,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(label, column);
                OnTap(label, handler);
                TabGrid.Children.Add(label);
                return label;
            }

            BoxView TabBoxView(int column)
            {
                var boxView = new BoxView
                {
                    BackgroundColor = Color.FromHex("#E8E8E8"),
                    HeightRequest = 3,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(2, 0, 2, 0)
                };
                Grid.SetColumn(boxView, column);
                TabGrid.Children.Add(boxView);
                return boxView;
            }

            Image TabbarImage(string source, double size, double opacity)
            {
                return new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = size,
                    Source = source,
                    WidthRequest = size,
                    Margin = new Thickness(0),
                    Opacity = opacity
                };
            }

            Image BadgeImage()
            {
                return new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 16,
                    Source = "ball_red_36.png",
                    WidthRequest = 16,
                    Margin = new Thickness(-32, -36, 0, 0)
                };
            }

            void AddTappableStackLayout(Grid grid, int column, EventHandler handler, params View[] views)
            {
                var layout = new StackLayout();
                Grid.SetColumn(layout, column);
                OnTap(layout, handler);
                foreach (var view in views)
                {
                    layout.Children.Add(view);
                }
                grid.Children.Add(layout);
            }

            Resources = new ResourceDictionary
            {
                { "PlaceTemplateSelector", new PlaceTemplateSelector() },
                { "ContactTemplateSelector", new ContactTemplateSelector() }
            };

            PageGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 0 },
                    new RowDefinition { Height = App.HeightTitleNavbar },
                    new RowDefinition { Height = App.HeightTitleTab },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 0 },
                    new RowDefinition { Height = 0 }
                }
            };

            ListListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true,
                Footer = new StackLayout { HeightRequest = 100 }
            };
            ListListView.Refreshing += ListListViewRefresh;
            ListListView.ItemTapped += ListListViewTapped;
            ListStackLayout = new StackLayout { Children = { ListListView } };
            Grid.SetRow(ListStackLayout, 3);
            PageGrid.Children.Add(ListStackLayout);

            BlurStackLayout = new StackLayout { IsClippedToBounds = false };
            Grid.SetRow(BlurStackLayout, 1);
            PageGrid.Children.Add(BlurStackLayout);

            var headerStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0)
            };
            Grid.SetRow(headerStackLayout, 1);

            MenuButton = new Image { HeightRequest = 30, Source = "menu_black_96.png", Margin = new Thickness(0), WidthRequest = 30 };
            MenuFrame = RoundFrame(MenuButton);
            MenuStackLayout = RoundButtonStackLayout(MenuFrame, true, new Thickness(20, 0, 0, 0), MenuButtonClicked);
            headerStackLayout.Children.Add(MenuStackLayout);

            CloseButton = new Image { HeightRequest = 30, Source = "close_black_96.png", Margin = new Thickness(0), WidthRequest = 30 };
            CloseStackLayout = RoundButtonStackLayout(RoundFrame(CloseButton), false, new Thickness(0), CloseButtonClicked);
            headerStackLayout.Children.Add(CloseStackLayout);

            BackButton = new Image { HeightRequest = 30, Source = "back_black_96.png", WidthRequest = 30, Margin = new Thickness(-3, 0, 0, 0) };
            BackStackLayout = RoundButtonStackLayout(RoundFrame(BackButton), true, new Thickness(20, 0, 0, 0), BackButtonClicked);
            headerStackLayout.Children.Add(BackStackLayout);

            SearchbarStackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(-10, 0, 14, 0),
                Padding = new Thickness(0)
            };
            headerStackLayout.Children.Add(SearchbarStackLayout);

            HereLabelStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };

            HereVideoLabel = new CenterLabel { HorizontalOptions = LayoutOptions.CenterAndExpand };
            HereVideoFrame = ChipFrame(HereVideoLabel);
            HereVideoStackLayout = ChipStackLayout(HereVideoFrame, false, LayoutOptions.EndAndExpand, 0, VideoTapped);
            HereLabelStackLayout.Children.Add(HereVideoStackLayout);

            HereMessageLabel = new CenterLabel { HorizontalOptions = LayoutOptions.CenterAndExpand };
            HereMessageFrame = ChipFrame(HereMessageLabel);
            HereMessageStackLayout = ChipStackLayout(HereMessageFrame, false, LayoutOptions.EndAndExpand, 10, MessageTapped);
            HereLabelStackLayout.Children.Add(HereMessageStackLayout);

            headerStackLayout.Children.Add(HereLabelStackLayout);

            PlaceLabelStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };

            PlaceMessageLabel = new CenterLabel { HorizontalOptions = LayoutOptions.CenterAndExpand };
            PlaceMessageFrame = ChipFrame(PlaceMessageLabel);
            PlaceMessageStackLayout = ChipStackLayout(PlaceMessageFrame, false, LayoutOptions.EndAndExpand, 0, MessageTapped);
            PlaceLabelStackLayout.Children.Add(PlaceMessageStackLayout);

            SearchLabel = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand };
            SearchFrame = ChipFrame(SearchLabel);
            SearchStackLayout = ChipStackLayout(SearchFrame, true, LayoutOptions.EndAndExpand, 0, SearchTapped);
            PlaceLabelStackLayout.Children.Add(SearchStackLayout);

            NewLabel = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand };
            NewFrame = ChipFrame(NewLabel);
            NewStackLayout = ChipStackLayout(NewFrame, true, LayoutOptions.End, 10, NewTapped);
            PlaceLabelStackLayout.Children.Add(NewStackLayout);

            headerStackLayout.Children.Add(PlaceLabelStackLayout);

            ContactLabelStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };

            GroupLabel = new CenterLabel { HorizontalOptions = LayoutOptions.CenterAndExpand };
            GroupFrame = ChipFrame(GroupLabel);
            GroupStackLayout = ChipStackLayout(GroupFrame, false, LayoutOptions.EndAndExpand, 0, GroupTapped);
            ContactLabelStackLayout.Children.Add(GroupStackLayout);

            ContactVideoLabel = new CenterLabel { HorizontalOptions = LayoutOptions.CenterAndExpand };
            ContactVideoFrame = ChipFrame(ContactVideoLabel);
            ContactVideoStackLayout = ChipStackLayout(ContactVideoFrame, false, LayoutOptions.EndAndExpand, 0, VideoTapped);
            ContactLabelStackLayout.Children.Add(ContactVideoStackLayout);

            ContactMessageLabel = new CenterLabel { HorizontalOptions = LayoutOptions.CenterAndExpand };
            ContactMessageFrame = ChipFrame(ContactMessageLabel);
            ContactMessageStackLayout = ChipStackLayout(ContactMessageFrame, false, LayoutOptions.EndAndExpand, 10, MessageTapped);
            ContactLabelStackLayout.Children.Add(ContactMessageStackLayout);

            ContactInviteLabel = new CenterLabel();
            ContactInviteFrame = ChipFrame(ContactInviteLabel);
            ContactInviteStackLayout = ChipStackLayout(ContactInviteFrame, true, LayoutOptions.EndAndExpand, 0, InviteTapped);
            ContactLabelStackLayout.Children.Add(ContactInviteStackLayout);

            ContactNewLabel = new CenterLabel();
            ContactNewFrame = ChipFrame(ContactNewLabel);
            ContactNewStackLayout = ChipStackLayout(ContactNewFrame, true, LayoutOptions.EndAndExpand, 10, ContactNewTapped);
            ContactLabelStackLayout.Children.Add(ContactNewStackLayout);

            headerStackLayout.Children.Add(ContactLabelStackLayout);

            PageGrid.Children.Add(headerStackLayout);

            TabGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(34, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 30 }
                }
            };
            TabLabel0 = TabLabel("        Nearby        ", 0, TabHereTapped);
            TabLabel1 = TabLabel("        Places        ", 1, TabPlacesTapped);
            TabLabel2 = TabLabel("        Contacts        ", 2, TabContactTapped);
            TabBoxView0 = TabBoxView(0);
            TabBoxView1 = TabBoxView(1);
            TabBoxView2 = TabBoxView(2);
            TabStackLayout = new StackLayout { Children = { TabGrid } };
            Grid.SetRow(TabStackLayout, 2);
            PageGrid.Children.Add(TabStackLayout);

            ResultsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0),
                ItemTemplate = new DataTemplate(LoadResultsItemTemplate)
            };
            ResultsStackLayout = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { ResultsListView }
            };
            Grid.SetRow(ResultsStackLayout, 3);
            PageGrid.Children.Add(ResultsStackLayout);

            TabbarGrid = new Grid
            {
                ColumnSpacing = 0,
                Padding = new Thickness(6, 6, 6, 4),
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 30 }
                }
            };
            Grid.SetRow(TabbarGrid, 4);

            PhotoGrid = new Grid
            {
                Padding = new Thickness(10, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
                }
            };
            Grid.SetColumn(PhotoGrid, 0);

            PhotoButton = TabbarImage("photo2_black_96.png", 30, 0.8);
            AddTappableStackLayout(PhotoGrid, 0, PhotoButtonClicked, PhotoButton);

            CameraButton = TabbarImage("camera2_black_96.png", 30, 0.8);
            Grid.SetColumn(CameraButton, 1);
            AddTappableStackLayout(PhotoGrid, 1, CameraButtonClicked, CameraButton);

            StartLabel = new Label
            {
                FontSize = 17,
                Margin = new Thickness(0),
                Text = "New",
                TextColor = Color.FromHex("#404040"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(StartLabel, 2);
            OnTap(StartLabel, StartTapped);
            PhotoGrid.Children.Add(StartLabel);

            TabbarGrid.Children.Add(PhotoGrid);

            HomeButton = TabbarImage("home_black_96.png", 28, 0.3);
            NewMainImage = BadgeImage();
            AddTappableStackLayout(TabbarGrid, 2, HomeButtonClicked, HomeButton, NewMainImage);

            MessageButton = TabbarImage("message_black_96.png", 28, 0.3);
            NewNoteImage = BadgeImage();
            AddTappableStackLayout(TabbarGrid, 3, MessageButtonClicked, MessageButton, NewNoteImage);

            SearchButton = TabbarImage("search_black_96.png", 28, 1);
            AddTappableStackLayout(TabbarGrid, 4, SearchButtonClicked, SearchButton);

            ProfileButton = TabbarImage("profile_black_96.png", 28, 0.3);
            AddTappableStackLayout(TabbarGrid, 5, ProfileButtonClicked, ProfileButton);

            PageGrid.Children.Add(TabbarGrid);

            WaitImage = new Image
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Source = "logo_green_1024_40.png",
                IsVisible = false
            };
            Grid.SetRow(WaitImage, 5);
            PageGrid.Children.Add(WaitImage);

            Content = PageGrid;
        }

        // Page ---------------
        /// <summary>
        /// The list in front: "h" Nearby (people within the user's range), "p" Places, "c" Contacts,
        /// "i" the phone's address book for invitations.
        /// </summary>
        public string ContactPlaceF;
        /// <summary>
        /// "0" (start, and set again by LoginPage): the next use reads the list from the server's
        /// Users row; "1": the list in memory (or its Settings cache) is current.
        /// </summary>
        public string ContactListF = "0", PlaceListF = "0";
        /// <summary>
        /// "n": an invitation was asked for (InviteSetN); "i": the user left the permission page with
        /// Back, so the Invite chip shows gray; "" once the address book has been read.
        /// </summary>
        public string InviteF = "";
        /// <summary>
        /// Created in the constructor. List scrolling, tab marking, refresh ending and the
        /// appearing steps are delegated to it.
        /// </summary>
        public PageLib PageLib0;
        /// <summary>
        /// Both lists hold the margin row (ViewcellF "m") first while the page shows them; the
        /// margin row is never stored.
        /// </summary>
        public ObservableCollection<Place> PlaceList = new ObservableCollection<Place>();
        public ObservableCollection<Contact> ContactList = new ObservableCollection<Contact>();
        /// <summary>
        /// The search bar's text box; each change of its text starts a new place search.
        /// </summary>
        private Entry SearchEntry;

        /// <summary>
        /// Delegates the page's appearing steps to OnAppearing1.
        /// </summary>
        protected override void OnAppearing()
        {
            OnAppearing1();
        }

        /// <summary>
        /// Public and calls base.OnAppearing itself, so calling it directly repeats the same steps
        /// as the page's appearing event.
        /// </summary>
        public void OnAppearing1()
        {
            base.OnAppearing();

            App.PageOnAppearing(this, SafeTop(), NewMainImage, NewNoteImage, TabbarGrid);

            // Only the top margin is replaced, with App.BottomMargin; the left, right and bottom
            // margins are kept.
            TabbarGrid.Margin = new Thickness(TabbarGrid.Margin.Left, App.BottomMargin, TabbarGrid.Margin.Right, TabbarGrid.Margin.Bottom);

            // Back, title, and the blur header with the list's margin once the settings are loaded
            PageLib0.OnAppearing();
        }

        double SafeTop()
        {
            // The iOS safe-area top inset is used only on iOS when the version string converts to
            // 11 or more. For example "12.1" gives the inset and "10.3" gives 0; every other
            // platform gets 0.
            return Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(Xamarin.Essentials.DeviceInfo.VersionString) >= 11D ? Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>()).Top : 0;
        }

        /// <summary>
        /// Called before the page comes to the front; the caller loads the list.
        /// </summary>
        public void Beg()
        {
            // Sets PageLib0's ItemAppearingF to "t" before the caller loads a list, and closes any
            // open search so the list, not the results, shows.
            PageLib0.ItemAppearingF = "t";
            SearchClose();
        }

        void ItemAppearing(object Sender, ItemVisibilityEventArgs e)
        {
            // ItemsSource may be null or another IEnumerable. Only an IList gives the row's index;
            // ObservableCollection is one.
            if (ListListView.ItemsSource is IList List0)
            {
                PageLib0.ItemAppearing(List0.IndexOf(e.Item), 3);
            }
        }

        void MenuButtonClicked(object sender, EventArgs e) { Menu.GoMenu(); }
        void CloseButtonClicked(object sender, EventArgs e) { Menu.GoClose(); }
        void BackButtonClicked(object sender, EventArgs e) { Menu.GoBack(); }

        /// <summary>
        /// The three controls in the bar's first column differ only in the first argument to
        /// Menu.GoMainNew: "p", "c" or "n".
        /// </summary>
        void PhotoButtonClicked(object Sender, EventArgs Args) { Menu.GoMainNew("p", "l"); }
        void CameraButtonClicked(object Sender, EventArgs Args) { Menu.GoMainNew("c", "l"); }
        void StartTapped(object Sender, EventArgs Args) { Menu.GoMainNew("n", "l"); }
        /// <summary>
        /// Indices 0 to 3 match the bar's columns 2 to 5 from left to right.
        /// </summary>
        void HomeButtonClicked(object Sender, EventArgs Args) { Menu.GoTabbar(0); }
        void MessageButtonClicked(object Sender, EventArgs Args) { Menu.GoTabbar(1); }
        void SearchButtonClicked(object Sender, EventArgs Args) { Menu.GoTabbar(2); }
        void ProfileButtonClicked(object Sender, EventArgs Args) { Menu.GoTabbar(3); }

        /// <summary>
        /// The task is discarded. If a later tab tap overtakes this one while it is loading,
        /// ListGet drops the older result itself.
        /// </summary>
        void TabHereTapped(object Sender, EventArgs Args) { AppLib.HapticLight(); _ = ListGet("h"); }
        void TabPlacesTapped(object Sender, EventArgs Args) { AppLib.HapticLight(); _ = ListGet("p"); }
        void TabContactTapped(object Sender, EventArgs Args) { AppLib.HapticLight(); _ = ListGet("c"); }

        /// <summary>
        /// Pull to refresh reads the places and contacts from the server again.
        /// </summary>
        void ListListViewRefresh(object sender, EventArgs e)
        {
            // Only places and contacts have cached copies. Setting their flag to "0" makes the
            // loader read the server again, while Nearby and the address book are always read
            // fresh.
            if (ContactPlaceF == "p") { PlaceListF = "0"; }
            if (ContactPlaceF == "c") { ContactListF = "0"; }
            // ListGet ends with PageLib0.ListRefresh(false), unless a newer ListGet overtakes this
            // one while it is loading.
            _ = ListGet(ContactPlaceF);
        }

        /// <summary>
        /// The cells handle their own taps; a tapped row of the address book is invited.
        /// </summary>
        void ListListViewTapped(object sender, ItemTappedEventArgs e)
        {
            // Removes the highlight; which rows are chosen is kept in each item's SelectF, not in
            // the list view's selection.
            ListListView.SelectedItem = null;

            // Only the address book invites on tap; the margin row at the top is never a target.
            if (ContactPlaceF == "i" && e.Item is Contact Contact0 && Contact0.ViewcellF != "m")
            {
                InviteOne(Contact0);
            }
        }

        /// <summary>
        /// Shows the chip group of the list in front; the Message, Video and Group chips wait for a
        /// selection (Select).
        /// </summary>
        void LabelSet()
        {
            // "c" and "i" share the contact chip group, so Invite and + Contact stay reachable
            // from the address book.
            HereLabelStackLayout.IsVisible = ContactPlaceF == "h";
            PlaceLabelStackLayout.IsVisible = ContactPlaceF == "p";
            ContactLabelStackLayout.IsVisible = ContactPlaceF == "c" || ContactPlaceF == "i";

            HereVideoLabel.Text = ContactVideoLabel.Text = "Video";
            HereMessageLabel.Text = PlaceMessageLabel.Text = ContactMessageLabel.Text = "Message";
            GroupLabel.Text = "Group";
            NewLabel.Text = "+ Place";
            ContactNewLabel.Text = "+ Contact";
            ContactInviteLabel.Text = "Invite";
            // The Search chip reads "Cancel" while the search bar is open, matching SearchTapped
            // and SearchClose.
            SearchLabel.Text = SearchbarStackLayout.IsVisible ? "Cancel" : "Search";

            // Chips that act on a selection use color ColorA[0, 1]; the always-present action
            // chips below use ColorA[2, 1].
            foreach (Frame Frame0 in new[] { HereVideoFrame, HereMessageFrame, PlaceMessageFrame, GroupFrame, ContactVideoFrame, ContactMessageFrame })
            {
                Frame0.BackgroundColor = Color.FromHex(App.ColorA[0, 1]);
            }

            foreach (Frame Frame0 in new[] { SearchFrame, NewFrame, ContactNewFrame })
            {
                Frame0.BackgroundColor = Color.FromHex(App.ColorA[2, 1]);
            }

            // InviteF "i" paints the Invite chip gray until the address book has been read and
            // InviteListGet clears the flag.
            ContactInviteFrame.BackgroundColor = InviteF == "i" ? App.ColorButtonGrayMedium : Color.FromHex(App.ColorA[2, 1]);
        }

        private static string SqlText(string s)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal, for
            // example O'Neil becomes O''Neil; null becomes "".
            return s == null ? "" : s.Replace("'", "''");
        }

        // List -----------------------------------------------------------
        public async Task ListGet(string F)
        {
            // A null or empty choice falls back to Nearby.
            if (F == null || F == "") { F = "h"; }

            // Set before any await, so the check after loading can tell whether a newer call has
            // taken over.
            ContactPlaceF = F;

            SearchClose();
            LabelSet();
            // Tab index: "h" gives "0", "p" gives "1", and both "c" and "i" give "2".
            PageLib0.TabSet(F == "h" ? "0" : F == "p" ? "1" : "2");

            IEnumerable List0;

            // Places and contacts come from the cached fields, which the loaders fill; the Nearby
            // and address-book lists are built new on each call.
            if (F == "p") { await PlaceListGet(); List0 = PlaceList; }
            else if (F == "c") { await ContactListGet(); List0 = ContactList; }
            else if (F == "i") { List0 = await InviteListGet(); }
            else { List0 = await NearbyGet(); }

            // A later ListGet took over while this one waited
            if (F != ContactPlaceF) { return; }

            // Unbinding before the template changes means the new selector is never applied to
            // rows of the previous list; setting the source again also redraws a list that is the
            // same collection.
            ListListView.ItemsSource = null;
            // Every list except places uses the contact selector, including Nearby and the address
            // book.
            ListListView.ItemTemplate = (DataTemplate)Resources[F == "p" ? "PlaceTemplateSelector" : "ContactTemplateSelector"];
            ListListView.ItemsSource = List0;

            PageLib0.ListRefresh(false);

            // Selected flags can survive in the cached lists, so the chips are set again for the
            // list now shown.
            Select();
        }

        /// <summary>
        /// Users.Place_List or Contact_List of the user (URL-encoded XML), null when the server does
        /// not answer.
        /// </summary>
        async Task<string> ListRead(string Column)
        {
            try
            {
                // The query selects one column of the user's own row. The user id passes through
                // SqlText, and the whole query is URL-escaped.
                RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

                List<string> Items0 = await RestService0.Get("AppServiceGet_A", "Key=" + App.KeyMethod + "&Query=" + Uri.EscapeDataString("select " + Column + " from Users where User_Id='" + SqlText(App.UserId) + "'") + "&Data=" + Column + "|nstring" + "&F=");

                // A usable reply has "True" first and the packed value second. Any other reply or
                // an exception gives null, and the callers then keep the Settings copy.
                if (Items0 != null && Items0.Count > 1 && Items0[0] == "True")
                {
                    // The stored value is URL-encoded by ListWrite, so it is decoded here to
                    // recover the XML.
                    return WebUtility.UrlDecode(Lib.Lib.StrPckSep(Items0[1], 0));
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Stores the list (without its margin row) in Settings and in the user's Users row.
        /// F: "p" places, "c" contacts.
        /// </summary>
        public async void ListWrite(string F)
        {
            // ListWrite is async void, so callers return before the upload finishes and never see
            // its errors.
            string Column, Xml;

            if (F == "p")
            {
                Column = "Place_List";
                Xml = Lib.Lib.StrXmlObj(new ObservableCollection<Place>(PlaceList.Where(o => o.ViewcellF != "m")));
                // Settings is updated first and synchronously, so the local copy is current even
                // if the upload fails.
                Helpers.Settings.PlaceList = Xml;
            }
            else
            {
                Column = "Contact_List";
                Xml = Lib.Lib.StrXmlObj(new ObservableCollection<Contact>(ContactList.Where(o => o.ViewcellF != "m")));
                Helpers.Settings.ContactList = Xml;
            }

            try
            {
                RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

                // The XML is URL-encoded so that its markup stays apart from the Key, Table, Query
                // and Data tags around it.
                await RestService0.Post("AppServiceSet", "<Key>" + App.KeyMethod + "</Key>" +
                  "<Table>Users</Table><Query>User_Id='" + SqlText(App.UserId) + "'</Query>" +
                  "<Data>" + Column + "|nstring|" + WebUtility.UrlEncode(Xml) + "</Data>");
            }
            catch { }
        }

        /// <summary>
        /// Index at which a row named Name keeps the list in name order, after the margin row.
        /// </summary>
        static int IndexGet(List<string> Names, string Name)
        {
            // Starts at 1 so the margin row at index 0 is never passed; the list must already
            // begin with it.
            int i = 1;

            // Moves past every name that sorts at or before Name, ignoring case, so equal names
            // are inserted after the existing ones. For Names ["", "Bob", "dan"] and Name "Carl",
            // "Bob" is passed and "dan" stops the loop, giving 2.
            while (i < Names.Count && string.Compare(Names[i], Name, StringComparison.OrdinalIgnoreCase) <= 0) { i++; }

            return i;
        }

        // Places ---------------------------------------------------------
        async Task PlaceListGet()
        {
            if (PlaceListF != "1")
            {
                // Set before the await, so a second call that arrives during the read does not
                // read the server again.
                PlaceListF = "1";

                string Xml = await ListRead("Place_List");

                // PlaceList is cleared only when the server answered, which forces the new XML to
                // be parsed below; on failure the memory list is kept.
                if (Xml != null) { Helpers.Settings.PlaceList = Xml; PlaceList = null; }
            }

            if (PlaceList == null || PlaceList.Count == 0)
            {
                // An empty list in memory is parsed from the Settings copy, which may be empty or
                // null.
                PlaceList = Lib.Lib.StrObjXml<ObservableCollection<Place>>(Helpers.Settings.PlaceList);
            }

            if (PlaceList == null || PlaceList.Count == 0 || PlaceList[0].ViewcellF != "m")
            {
                // Makes sure the margin row comes first, whose Margin is HeightTitleNavbar plus
                // HeightTitleTab, and removes any margin rows found further down.
                PlaceList = new ObservableCollection<Place>(new[] { new Place { ViewcellF = "m", Margin = App.HeightTitleNavbar + App.HeightTitleTab } }.Concat((PlaceList ?? new ObservableCollection<Place>()).Where(o => o.ViewcellF != "m")));
            }
        }

        /// <summary>
        /// The name of the saved place whose box holds the point, "" when none.
        /// </summary>
        public Task<string> PlaceGet(double Latitude, double Longitude)
        {
            // Reads the Settings copy when memory is empty, but adds no margin row; the loop below
            // skips margin rows anyway.
            if (PlaceList == null || PlaceList.Count == 0)
            {
                PlaceList = Lib.Lib.StrObjXml<ObservableCollection<Place>>(Helpers.Settings.PlaceList);
            }

            if (PlaceList != null)
            {
                foreach (Place Place0 in PlaceList)
                {
                    // Bounds are strict, so a point exactly on a box edge does not match. The
                    // first matching place in list order wins.
                    if (Place0.ViewcellF != "m" && Latitude > Place0.RangeLatitudeMin && Latitude < Place0.RangeLatitudeMax && Longitude > Place0.RangeLongitudeMin && Longitude < Place0.RangeLongitudeMax)
                    {
                        return Task.FromResult(Place0.Name);
                    }
                }
            }

            return Task.FromResult("");
        }

        /// <summary>
        /// The range index (Location.MiscLocalDistanceFeetIndex) whose box is the place's.
        /// </summary>
        static int RangeGet(Place Place0)
        {
            // Half the latitude span is scaled by 364320 to feet. A box of ±0.001 degrees gives
            // 0.001 × 364320 = 364.32 feet.
            double Feet = (Place0.RangeLatitudeMax - Place0.RangeLatitudeMin) / 2 * 364320.0;
            int Range = 0;

            for (int i = 1; i < 8; i++)
            {
                // Keeps the index from 0 to 7 whose feet value is closest; on a tie the lower
                // index stays.
                if (Math.Abs(Location.MiscLocalDistanceFeetIndex(i) - Feet) < Math.Abs(Location.MiscLocalDistanceFeetIndex(Range) - Feet)) { Range = i; }
            }

            return Range;
        }

        void NewTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            // Kept separate, so the same step can be started without a tap.
            NewTapped1();
        }

        /// <summary>
        /// A new place at the device's position.
        /// </summary>
        public async void NewTapped1()
        {
            // A null position means no location could be had; the user is told and nothing is
            // created.
            var Position0 = await App.Location0.PositionSetRetry("m");

            if (Position0 == null)
            {
                await DisplayAlert("", App.MainPage0.MessageLocation, "OK");
                return;
            }

            // Opens the name and range dialog over this page, with "New place" as its title.
            New(this, Position0.Latitude, Position0.Longitude, "New place");
        }

        /// <summary>
        /// Asks for a name and a range, then saves the range's box around the point as a place.
        /// </summary>
        public async void New(Page Page0, double Latitude, double Longitude, string Title, string Name = "")
        {
            List<string> RangeList = new List<string>();

            // Eight choices, indices 0 to 7, the same range as RangeGet picks from.
            for (int i = 0; i < 8; i++) { RangeList.Add(Location.DistanceString(Location.MiscLocalDistanceFeetIndex(i), "r")); }

            // The dialog runs on Page0's navigation, so it opens over whichever page asked.
            // Flds[0] is the name and Flds[3] the chosen range index.
            string[] Flds = await Input.InputBox(Page0.Navigation, Title, "", "Place name", Name, true, "", "", false, "", "", false, "Range", -1, true, RangeList, App.ColorApp);

            // A cancel, a blank name or no range chosen saves nothing.
            if (Flds[0] == null || Flds[0].Trim() == "" || Flds[3] == null) { return; }

            int Feet = Location.MiscLocalDistanceFeetIndex(Lib.Lib.ConvertIntString(Flds[3]));
            double Latitude0 = Location.MiscLocalDistanceLatitude(Feet);
            // The longitude half-width depends on the latitude, because the same feet cover more
            // degrees of longitude away from the equator.
            double Longitude0 = Location.MiscLocalDistanceLongitude(Feet, Latitude);

            // Loads the list first, so it starts with the margin row that IndexGet skips.
            await PlaceListGet();

            // The box is centered on the point with the range's half-widths, and Text shows the
            // range as a distance.
            Place Place0 = new Place { ViewcellF = "p", Name = Flds[0].Trim(), Text = Location.DistanceString(Feet, "r"), RangeLatitudeMin = Latitude - Latitude0, RangeLatitudeMax = Latitude + Latitude0, RangeLongitudeMin = Longitude - Longitude0, RangeLongitudeMax = Longitude + Longitude0 };

            // Names are not checked for duplicates; a repeated name goes after the existing one.
            PlaceList.Insert(IndexGet(PlaceList.Select(o => o.Name).ToList(), Place0.Name), Place0);

            ListWrite("p");
        }

        // Contacts -------------------------------------------------------
        async Task ContactListGet()
        {
            if (ContactListF != "1")
            {
                // Same order as in PlaceListGet: the flag is set before the await, and a server
                // answer replaces the Settings copy and forces a parse.
                ContactListF = "1";

                string Xml = await ListRead("Contact_List");

                if (Xml != null) { Helpers.Settings.ContactList = Xml; ContactList = null; }
            }

            if (ContactList == null || ContactList.Count == 0)
            {
                ContactList = Lib.Lib.StrObjXml<ObservableCollection<Contact>>(Helpers.Settings.ContactList);
            }

            if (ContactList == null || ContactList.Count == 0 || ContactList[0].ViewcellF != "m")
            {
                // Adds the margin row in front of whatever was parsed, or makes a list holding
                // only the margin row.
                ContactList = ContactListNew(ContactList);
            }
        }

        /// <summary>
        /// The margin row, then the rows of List0.
        /// </summary>
        ObservableCollection<Contact> ContactListNew(IEnumerable<Contact> List0)
        {
            // Any margin rows in List0 are dropped, and a null List0 gives a list holding only the
            // new margin row.
            return new ObservableCollection<Contact>(new[] { new Contact { ViewcellF = "m", Margin = App.HeightTitleNavbar + App.HeightTitleTab } }.Concat((List0 ?? new Contact[0]).Where(o => o.ViewcellF != "m")));
        }

        /// <summary>
        /// A row with the shape image and initial that the same name already has in List0, else
        /// the next one.
        /// </summary>
        Contact ContactNew(IEnumerable<Contact> List0, string UserGroupF, string Name, string UserId, string UserPhoto, string FirstLast, string Bio, string Company, string Location0, string Place0, string School)
        {
            // Rows with the same name share one shape image and text color, so a person looks the
            // same in every list.
            Contact Contact1 = List0?.FirstOrDefault(o => o.ViewcellF != "m" && o.Name == Name);
            // Otherwise PageLib.ListAddImage1 gives the next image and text color pair.
            string[] ImageColor = Contact1 != null ? new[] { Contact1.UserImage, Contact1.UserTextcolor } : PageLib.ListAddImage1();

            // A space is appended before taking the first character, so a null or empty name gives
            // " " instead of failing; "anna" gives "A".
            return new Contact { ViewcellF = "c", UserGroupF = UserGroupF, Name = Name, UserId = UserId, UserPhoto = UserPhoto, FirstLast = FirstLast, Bio = Bio, Company = Company, Location = Location0, Place = Place0, School = School, UserInitial = ((Name ?? "") + " ").Substring(0, 1).ToUpper(), UserImage = ImageColor[0], UserTextcolor = ImageColor[1] };
        }

        /// <summary>
        /// Adds the row in name order unless the list holds the same user (or group) already.
        /// </summary>
        void ContactAdd(Contact Contact0)
        {
            // A duplicate means the same UserGroupF and UserId, so a user row and a group row
            // never count as duplicates of each other.
            if (ContactList.Any(o => o.ViewcellF != "m" && o.UserGroupF == Contact0.UserGroupF && o.UserId == Contact0.UserId)) { return; }

            // Inserted in name order after the margin row, then saved at once.
            ContactList.Insert(IndexGet(ContactList.Select(o => o.Name).ToList(), Contact0.Name), Contact0);

            ListWrite("c");
        }

        public async Task ListAddContact(string UserGroupF, string Name, string UserId, string User, string UserPhoto, string FirstLast, string Bio, string Company, string Location0, string Place0, string School)
        {
            // Rows without a user id are never stored.
            if (UserId == null || UserId == "") { return; }

            // Makes sure the contacts are loaded and that the margin row is first before
            // ContactAdd inserts.
            await ContactListGet();

            ContactAdd(ContactNew(ContactList, UserGroupF, Name, UserId, UserPhoto, FirstLast, Bio, Company, Location0, Place0, School));
        }

        public void ListDeleteContact(Contact Contact0)
        {
            // Nothing is written when the row is not in the list.
            if (ContactList == null || !ContactList.Remove(Contact0)) { return; }

            ListWrite("c");

            // Deleting a selected row may leave no selection, so the chips are checked again.
            Select();
        }

        public void ListClearContact()
        {
            // Only memory is emptied; the Settings copy and the server row stay until the next
            // ListWrite.
            ContactList = ContactListNew(null);

            // The view is bound again only while contacts are shown, since the field now holds a
            // new collection.
            if (ContactPlaceF == "c") { ListListView.ItemsSource = ContactList; }
        }

        /// <summary>
        /// Users rows (the columns a contact row shows, then Latitude and Longitude) that match
        /// Where.
        /// </summary>
        async Task<List<string[]>> UsersGet(string Where)
        {
            List<string[]> Rows = new List<string[]>();

            try
            {
                RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

                // Where is pasted into the query as it stands, so callers pass values already
                // quoted through SqlText. The Data part lists the ten columns with their types.
                List<string> Items0 = await RestService0.Get("AppServiceGet_A", "Key=" + App.KeyMethod +
                  "&Query=" + Uri.EscapeDataString("select User_Id,User0,First_Name,Last_Name,Bio,Company,School,Settings_Image_1,Latitude,Longitude from Users where " + Where) +
                  "&Data=User_Id|string|User0|string|First_Name|string|Last_Name|string|Bio|string|Company|string|School|string|Settings_Image_1|string|Latitude|double|Longitude|double" +
                  "&F=");

                if (Items0 != null && Items0.Count > 1 && Items0[0] == "True")
                {
                    // Rows are split on "[r]" and columns on "[c]". Columns come in the selected
                    // order: 0 User_Id, 1 User0, 2 First_Name, 3 Last_Name, 4 Bio, 5 Company, 6
                    // School, 7 Settings_Image_1, 8 Latitude, 9 Longitude.
                    foreach (string Row in Items0[1].Split(new[] { "[r]" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] Cols = Row.Split(new[] { "[c]" }, StringSplitOptions.None);

                        // Rows with fewer than ten columns are dropped, so callers can index up to
                        // 9 safely.
                        if (Cols.Length >= 10) { Rows.Add(Cols); }
                    }
                }
            }
            catch { }

            // An exception or a failed reply gives an empty list, which the callers treat as "not
            // found" or "nobody nearby".
            return Rows;
        }

        /// <summary>
        /// A user is added by name; the name must be a user of the server.
        /// </summary>
        async void ContactNewTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            string[] Flds = await Input.InputBox(Navigation, "New contact", "", "User name", "", true, "", "", false, "", "", false, "", -1, false, null, App.ColorApp);

            if (Flds[0] == null || Flds[0].Trim() == "") { return; }

            // The name must match User0 exactly; only the first matching row is used.
            List<string[]> Rows = await UsersGet("User0='" + SqlText(Flds[0].Trim()) + "'");

            if (Rows.Count == 0)
            {
                await DisplayAlert("", Flds[0].Trim() + " not found", "OK");
                return;
            }

            string[] Cols = Rows[0];

            // User0 fills both the name and the user, and the first and last names are joined, for
            // example "Ann " plus "" gives "Ann". Location and place stay empty.
            await ListAddContact("u", Cols[1], Cols[0], Cols[1], Cols[7], (Cols[2] + " " + Cols[3]).Trim(), Cols[4], Cols[5], "", "", Cols[6]);
        }

        /// <summary>
        /// Users whose last reported location lies within the user's range box, as NotePage's
        /// Nearby notes find theirs.
        /// </summary>
        async Task<ObservableCollection<Contact>> NearbyGet()
        {
            // Starts with only the margin row, so every early return still gives a list the view
            // can show.
            ObservableCollection<Contact> List0 = ContactListNew(null);

            var Position0 = await App.Location0.PositionSetRetry("m");

            if (Position0 == null)
            {
                await DisplayAlert("", App.MainPage0.MessageLocation, "OK");
                return List0;
            }

            try
            {
                RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

                // Coordinates are formatted with the invariant culture so the decimal point is "."
                // on any phone. RangeMin comes from App.SettingsA[10, 3].
                List<string> Radius0 = await RestService0.Get("AppServiceLocalRange", "Latitude=" + Position0.Latitude.ToString(CultureInfo.InvariantCulture) + "&Longitude=" + Position0.Longitude.ToString(CultureInfo.InvariantCulture) + "&RangeMin=" + App.SettingsA[10, 3]);

                if (Radius0 == null || Radius0.Count < 2 || Radius0[0] == "Error" || Radius0[0] == "False") { return List0; }

                // The reply's second item is a range index, turned into feet and then into degrees
                // exactly as New does for a place.
                int Feet = Location.MiscLocalDistanceFeetIndex(Lib.Lib.ConvertIntString(Radius0[1]));
                double Latitude = Location.MiscLocalDistanceLatitude(Feet);
                double Longitude = Location.MiscLocalDistanceLongitude(Feet, Position0.Latitude);

                // Excludes the user's own row and uses strict bounds around the current position.
                string Where = string.Format(CultureInfo.InvariantCulture, "User_Id<>'{0}' and Latitude>{1} and Latitude<{2} and Longitude>{3} and Longitude<{4}", SqlText(App.UserId), Position0.Latitude - Latitude, Position0.Latitude + Latitude, Position0.Longitude - Longitude, Position0.Longitude + Longitude);

                foreach (string[] Cols in await UsersGet(Where))
                {
                    // A user is kept only when BlockListChk returns true.
                    if (!App.MainPage0.BlockListChk(Cols[0])) { continue; }

                    // The distance from the user to the other user's stored position fills the
                    // row's Location field.
                    string Distance = Location.DistanceString(Location.DistanceGet(Position0.Latitude, Position0.Longitude, Lib.Lib.ConvertDoubleString(Cols[8]), Lib.Lib.ConvertDoubleString(Cols[9])), "a");

                    // Passing List0 makes rows with the same name share an image within this list.
                    List0.Add(ContactNew(List0, "u", Cols[1], Cols[0], Cols[7], (Cols[2] + " " + Cols[3]).Trim(), Cols[4], Cols[5], Distance, "", Cols[6]));
                }
            }
            catch { }

            return List0;
        }

        // Selection ------------------------------------------------------
        List<Contact> ContactSelected()
        {
            // Gives an empty list while places are shown; margin rows are never counted.
            return ListListView.ItemsSource is IEnumerable<Contact> List0 ? List0.Where(o => o.SelectF && o.ViewcellF != "m").ToList() : new List<Contact>();
        }

        /// <summary>
        /// The users of the rows; a group row holds its users' ids joined with ",".
        /// </summary>
        static List<string> UserIds(List<Contact> List0)
        {
            // Splits group ids and drops blanks and repeats. A group "u1,u2" and a user "u2" give
            // ["u1", "u2"]; a null id adds nothing.
            return List0.SelectMany(o => (o.UserId ?? "").Split(',')).Where(o => o != "").Distinct().ToList();
        }

        /// <summary>
        /// Called by the cells when a row's selection changes: the Message, Video and Group chips
        /// show while rows are selected.
        /// </summary>
        public void Select()
        {
            // The address book never enables these chips, even when rows are marked.
            bool SelectF = ContactPlaceF != "i" && (ListListView.ItemsSource is IEnumerable<Place> List0 ? List0.Any(o => o.SelectF && o.ViewcellF != "m") : ContactSelected().Count > 0);

            // Every group is set, but LabelSet keeps only one group visible.
            HereVideoStackLayout.IsVisible = HereMessageStackLayout.IsVisible = SelectF;
            PlaceMessageStackLayout.IsVisible = SelectF;
            GroupStackLayout.IsVisible = ContactVideoStackLayout.IsVisible = ContactMessageStackLayout.IsVisible = SelectF;
        }

        /// <summary>
        /// To the selected place: a public message to everyone in its box; else to the selected
        /// people.
        /// </summary>
        void MessageTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            if (ContactPlaceF == "p")
            {
                // Only the first selected place is used.
                Place Place0 = PlaceList.FirstOrDefault(o => o.SelectF && o.ViewcellF != "m");

                if (Place0 == null) { return; }

                Menu.PopModalAsyncAll();
                App.Menu0.Detail = App.MainCarousel0;
                App.MainCarousel0.CurrentPage = App.MainPage0;
                App.MainPage0.AppSet("l", "", "s");
                // The message is centered on the box's middle point, with the range index that
                // RangeGet finds closest to the box's size.
                App.MainPage0.ContactSet("p", "", "", Place0.Name, (Place0.RangeLatitudeMin + Place0.RangeLatitudeMax) / 2, (Place0.RangeLongitudeMin + Place0.RangeLongitudeMax) / 2, RangeGet(Place0), "Public message to " + Place0.Name);
                // After AppSet, which resets it: Back and Leave return to the places.
                App.BackF = "c";
                App.Menu0.Detail.Focus();
                return;
            }

            List<Contact> List0 = ContactSelected();

            if (List0.Count == 0) { return; }

            // Ids are joined with "," and the names with ", ", so a group row adds all of its
            // members.
            Menu.GoMessage(string.Join(",", UserIds(List0)), string.Join(", ", List0.Select(o => o.Name)));
            App.BackF = "c";
        }

        async void VideoTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            List<string> Ids = UserIds(ContactSelected());

            if (Ids.Count == 0) { return; }

            // Each id is escaped and quoted on its own, so u1 and u2 become 'u1','u2'.
            await Menu.GoVideo("", string.Join(",", Ids.Select(o => "'" + SqlText(o) + "'")));
        }

        /// <summary>
        /// Joins the selected contacts into one group row (UserGroupF "g").
        /// </summary>
        void GroupTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            List<Contact> List0 = ContactSelected();

            // Groups are made only on the contacts tab, not from Nearby or the address book.
            if (ContactPlaceF != "c" || List0.Count == 0) { return; }

            // Selection is cleared first, so the chips hide after the group is added.
            foreach (Contact Contact0 in List0) { Contact0.SelectF = false; }

            // ContactAdd skips a group with the same joined ids. Since the ids follow list order,
            // selecting the same members again finds the duplicate.
            ContactAdd(ContactNew(ContactList, "g", string.Join(", ", List0.Select(o => o.Name)), string.Join(",", UserIds(List0)), "", "", "", "", "", "", ""));

            // Redraw the cleared selection
            ListListView.ItemsSource = null;
            ListListView.ItemsSource = ContactList;

            Select();
        }

        // Invitations ----------------------------------------------------
        void InviteTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            InviteSetN();
        }

        /// <summary>
        /// Shows the phone's address book, or first asks for the contacts permission (PermissionPage
        /// then calls ListGet("i"), or its Back sets InviteF "i" and shows the contacts).
        /// </summary>
        public void InviteSetN()
        {
            // Set before the permission check, so the permission page's return path can see that
            // an invitation was asked for.
            InviteF = "n";

            // The permission is checked through the platform service; when it is missing, the
            // permission page is shown and no list is loaded here.
            if (!DependencyService.Get<Interface0>().PermissionContactChk())
            {
                Menu.GoPermissionModal("00001", "i", "c");
                return;
            }

            // The task is discarded; ListGet shows the address book when it is done.
            _ = ListGet("i");
        }

        async Task<ObservableCollection<Contact>> InviteListGet()
        {
            ObservableCollection<Contact> List0 = ContactListNew(null);

            // Reading the address book clears the Back marker, so the Invite chip takes its normal
            // color again.
            InviteF = "";

            try
            {
                if (await CrossContacts.Current.RequestPermission())
                {
                    foreach (var Contact1 in await CrossContacts.Current.GetContactsAsync())
                    {
                        // Rows have an empty user id, which makes LiveContactNewTappedNew offer an
                        // invitation instead of a chat.
                        Contact Contact0 = ContactNew(List0, "i", Contact1.DisplayName, "", "", "", "", "", "", "", "");
                        // Only the first phone number and the first e-mail address are kept;
                        // either may be null.
                        Contact0.Phone = Contact1.Phones.Select(o => o.Number).FirstOrDefault();
                        Contact0.Email = Contact1.Emails.Select(o => o.Address).FirstOrDefault();
                        List0.Add(Contact0);
                    }
                }
            }
            catch { }

            // When permission is refused or reading fails, only the rows read so far are returned,
            // at least the margin row.
            return List0;
        }

        async void InviteOne(Contact Contact0)
        {
            // The user id passed is empty, so the reply is either ["Invited"] or empty.
            List<string> Values = await LiveContactNewTappedNew(Contact0.Phone, Contact0.Email, "Send " + Contact0.Name + " an invitation?", "", Contact0.Name);

            if (Values.Count == 0 || Values[0] != "Invited") { return; }

            // Marks the row as invited.
            Contact0.UpdateDateS = "Invited";

            // Redraw the row
            IEnumerable List0 = ListListView.ItemsSource;
            ListListView.ItemsSource = null;
            ListListView.ItemsSource = List0;
        }

        /// <summary>
        /// ["True", UserId, UserName] for a user who has signed up; else, once the user agrees to
        /// Prompt, an invitation by SMS (Phone) or e-mail (Email) and ["Invited"]; else empty.
        /// </summary>
        public async Task<List<string>> LiveContactNewTappedNew(string Phone, string Email, string Prompt, string UserId, string UserName)
        {
            // A signed-up user returns at once; no prompt is shown and nothing is sent.
            if (UserId != null && UserId != "") { return new List<string> { "True", UserId, UserName }; }

            // Without a phone or an e-mail there is no way to send, so the result is empty.
            if ((Phone == null || Phone == "") && (Email == null || Email == "")) { return new List<string>(); }

            if (!await DisplayAlert("", Prompt, "Yes", "No")) { return new List<string>(); }

            string Text = App.UserName + " invites you to chat with people nearby: " + LocalLib.UriShare;

            // SMS is used when there is a phone number; otherwise e-mail. A contact with both gets
            // only the SMS.
            bool SentF = Phone != null && Phone != "" ? await LocalLib.SendSms(Text, new List<string> { Phone }) : await LocalLib.SendEmail("Invitation", Text, new List<string> { Email });

            return SentF ? new List<string> { "Invited" } : new List<string>();
        }

        // Place search ---------------------------------------------------
        void SearchTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            // The same chip opens and closes the search.
            if (SearchbarStackLayout.IsVisible) { SearchClose(); return; }

            SearchbarStackLayout.IsVisible = true;
            ResultsStackLayout.IsVisible = true;
            // The results take the list's place in row 3 while the search is open.
            ListStackLayout.IsVisible = false;
            SearchLabel.Text = "Cancel";
            SearchEntry.Focus();
        }

        /// <summary>
        /// Called by ListGet and Beg as well, so switching lists always returns to the list view.
        /// </summary>
        void SearchClose()
        {
            SearchbarStackLayout.IsVisible = false;
            ResultsStackLayout.IsVisible = false;
            ListStackLayout.IsVisible = true;
            SearchLabel.Text = "Search";
        }

        /// <summary>
        /// Results of the Places text search for the typed text; a result is a Place whose box is
        /// its point.
        /// </summary>
        async void SearchTextChanged(object Sender, TextChangedEventArgs Args)
        {
            // Text is trimmed. A blank text returns early and leaves the earlier results showing.
            string Text0 = (Args.NewTextValue ?? "").Trim();

            if (Text0 == "") { return; }

            ObservableCollection<Place> Results = new ObservableCollection<Place>();

            try
            {
                using (HttpClient Client = new HttpClient())
                {
                    // Queries the text-search endpoint at Constants.UrlGooglePlace with the
                    // escaped text and the API key, then parses the JSON reply.
                    var Json = Newtonsoft.Json.Linq.JObject.Parse(await Client.GetStringAsync(Constants.UrlGooglePlace + "/textsearch/json?query=" + Uri.EscapeDataString(Text0) + "&key=" + Constants.GoogleApi));

                    foreach (var Result0 in Json["results"])
                    {
                        double Latitude = (double)Result0["geometry"]["location"]["lat"];
                        double Longitude = (double)Result0["geometry"]["location"]["lng"];

                        // The result's point fills both the minimum and the maximum of each bound,
                        // so the box has no size; New later builds the real box around the point.
                        Results.Add(new Place { Name = (string)Result0["name"], Text = (string)Result0["formatted_address"], RangeLatitudeMin = Latitude, RangeLatitudeMax = Latitude, RangeLongitudeMin = Longitude, RangeLongitudeMax = Longitude });
                    }
                }
            }
            catch { }

            // A later text took over while this one waited
            if ((SearchEntry.Text ?? "").Trim() != Text0) { return; }

            // Only the reply for the current text is shown; replies to older text that arrive late
            // are dropped by the check above.
            ResultsListView.ItemsSource = Results;
        }

        /// <summary>
        /// Each result row shows the Name binding above the smaller gray Text binding, which holds
        /// the formatted address.
        /// </summary>
        object LoadResultsItemTemplate()
        {
            Label NameLabel = new Label { FontSize = 17, TextColor = Color.FromHex("#404040") };
            NameLabel.SetBinding(Label.TextProperty, "Name");

            Label TextLabel = new Label { FontSize = 13, TextColor = Color.FromHex("#808080") };
            TextLabel.SetBinding(Label.TextProperty, "Text");

            return new ViewCell { View = new StackLayout { Padding = new Thickness(15, 8, 15, 8), Spacing = 2, Children = { NameLabel, TextLabel } } };
        }

        /// <summary>
        /// The picked result becomes a place (its name offered, a range asked).
        /// </summary>
        void ResultsTapped(object Sender, ItemTappedEventArgs e)
        {
            // Clears the highlight, so the same result can be tapped again.
            ResultsListView.SelectedItem = null;

            Place Place0 = (Place)e.Item;

            SearchClose();

            // The minimum bounds are the result's point. The result's name is offered in the
            // dialog, and a range is still asked for.
            New(this, Place0.RangeLatitudeMin, Place0.RangeLongitudeMin, "Save to places", Place0.Name);
        }
    }
}
