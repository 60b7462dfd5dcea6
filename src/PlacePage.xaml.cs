using System;
using System.Net.Http;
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
using Plugin.Badge.Abstractions;
using Plugin.FirebasePushNotification;
using Newtonsoft.Json;
using _KelpNet;
using _PlacesDataSearchbarSample.Resources;
using _RealtimeHumanMonitorLibrary;
using _KelpNetRemote;
using DurianCode.PlacesSearchBar;
using Stormlion.PhotoBrowser;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using System.Security.Cryptography;
using System.Web;
using AiForms.Layouts;
using Xamarin.Essentials;

namespace Local
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlacePage : ContentPage
    {
        /// <summary>
        /// Six rows: 0 and 4 and 5 are height 0, 1 is the 50-high header, 2 the 40-high tab strip,
        /// 3 takes the rest. The tab bar in row 4 and WaitImage in row 5 get no height from these
        /// definitions.
        /// </summary>
        private Grid PageGrid;
        private StackLayout ListStackLayout;
        private ListView ListListView;
        private StackLayout BlurStackLayout;
        private StackLayout MenuStackLayout;
        private Frame MenuFrame;
        /// <summary>
        /// MenuStackLayout and BackStackLayout both start visible; CloseStackLayout starts hidden.
        /// </summary>
        private Image MenuButton;
        private StackLayout CloseStackLayout;
        private Image CloseButton;
        private StackLayout BackStackLayout;
        private Image BackButton;
        private StackLayout SearchbarStackLayout;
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
        private Label TabLabel0;
        private Label TabLabel1;
        private Label TabLabel2;
        private BoxView TabBoxView0;
        private BoxView TabBoxView1;
        private BoxView TabBoxView2;
        /// <summary>
        /// Shares row 3 with ListStackLayout and starts hidden, so only one of the two lists should
        /// be visible at a time.
        /// </summary>
        private StackLayout ResultsStackLayout;
        private ListView ResultsListView;
        private Grid TabbarGrid;
        private Grid PhotoGrid;
        private Image PhotoButton;
        private Image CameraButton;
        private Label StartLabel;
        private Image HomeButton;
        /// <summary>
        /// Badge images use a negative top-left margin (-32, -36) so the 16x16 dot overlaps the
        /// corner of the 28-high icon above it in the same stack.
        /// </summary>
        private Image NewMainImage;
        private Image MessageButton;
        private Image NewNoteImage;
        private Image SearchButton;
        private Image ProfileButton;
        private Image WaitImage;

        public PlacePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the whole view tree in code. Order matters: TabGrid must be assigned before
        /// TabLabel or TabBoxView run, because both add their views straight into it.
        /// BlurStackLayout is added to row 1 before the header, so the header draws above it.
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
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 40 },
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
    }
}
