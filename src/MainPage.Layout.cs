/*
 * Builds the whole main page in code instead of XAML: InitializeComponent creates an eight-row
 * grid and stores each control it needs later in a field, and small static factories give the
 * repeated buttons, range steps and badges the same look. Tap handlers are attached through OnTap
 * as each view is made. The MessageTemplateSelector resource must be added before the chat list is
 * made, since the list reads it as its item template. The editor's text is bound to
 * "SendEntryText" on whatever binding context the page has.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;
using Plugin.InAppBilling;
using System;
using Plugin.Settings;

namespace Local
{
    public partial class MainPage : ContentPage
    {
        Boolean DoneLoading = false;
        Boolean DidSelfUpdate = false;

        /// <summary>
        /// Shared by the title, both range labels and the New and Leave labels.
        /// </summary>
        static readonly Color DarkTextColor = Color.FromHex("#404040");
        static readonly Color EntryBackgroundColor = Color.FromHex("#F0F0F0");

        /// <summary>
        /// Starts hidden and sits in row 4 with IntroStackLayout, so showing the chat means
        /// flipping both visibilities.
        /// </summary>
        private StackLayout ChatStackLayout;
        private ListView ChatListView;
        private StackLayout BlurStackLayout;
        private StackLayout MenuStackLayout;
        private Image MenuButton;
        private StackLayout BackStackLayout;
        private Image BackButton;
        private StackLayout WeegyStackLayout;
        private Image WeegyImage;
        private Frame AppFrame;
        private CenterLabel AppButton;
        private Label TitleLabel;
        private Grid RangeGrid;
        private BoxView RangeBoxView;
        private StackLayout RangeStackLayout;
        /// <summary>
        /// Each of the eight steps carries its index "0" to "7" as ClassId and is wrapped by
        /// CreateRangeItem before it joins RangeStackLayout.
        /// </summary>
        private Image RangeImage0;
        private Image RangeImage1;
        private Image RangeImage2;
        private Image RangeImage3;
        private Image RangeImage4;
        private Image RangeImage5;
        private Image RangeImage6;
        private Image RangeImage7;
        private Label RangeLabel;
        private StackLayout IntroStackLayout;
        private Image IntroButton;
        /// <summary>
        /// Made empty and padded 40 on each side, so its content has to be added to it later.
        /// </summary>
        private StackLayout IntroStackLayout1;
        private Grid EntryGrid;
        private Image SendImage;
        private EditorB SendEntry0;
        private Image CloseButton;
        private Image SendButton;
        private Grid TabbarGrid;
        /// <summary>
        /// Fills tab bar column 0, which is 50 of the 100 star units, so it gets half the bar and
        /// the four icon columns get a tenth each.
        /// </summary>
        private Grid PhotoGrid;
        private Image PhotoButton;
        private Image CameraButton;
        private Label StartLabel;
        private Label LeaveLabel;
        private Image HomeButton;
        private Image NewMainImage;
        private Image MessageButton;
        private Image NewNoteImage;
        private Image SearchButton;
        private Image ProfileButton;
        /// <summary>
        /// Placed in row 7, which starts at zero height, so IsVisible alone does not show it.
        /// </summary>
        private Image WaitImage;

        /// <summary>
        /// Rows 0, 5, 6 and 7 start at zero height, so the entry bar, tab bar and wait image stay
        /// hidden until those row heights change. The chat list and intro panel share row 4, and
        /// the title and range picker share row 2, so visibility decides which one shows.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("MessageTemplateSelector", new MessageTemplateSelector());

            var mainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.HeightTitleWeegy) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.HeightTitleTitle) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });

            // Chat list
            ChatListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = (DataTemplate)Resources["MessageTemplateSelector"],
                SeparatorVisibility = SeparatorVisibility.None,
                Footer = new StackLayout { HeightRequest = 150 }
            };
            ChatListView.ItemTapped += ChatListViewTapped;
            ChatStackLayout = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(0)
            };
            ChatStackLayout.Children.Add(ChatListView);
            Grid.SetRow(ChatStackLayout, 4);
            mainGrid.Children.Add(ChatStackLayout);

            BlurStackLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                IsClippedToBounds = false
            };
            Grid.SetRow(BlurStackLayout, 1);
            mainGrid.Children.Add(BlurStackLayout);

            // Header
            var headerGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(0)
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            Grid.SetRow(headerGrid, 1);

            var navStackLayout = new StackLayout
            {
                Margin = new Thickness(20, 6, 0, 0),
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(navStackLayout, 0);

            MenuButton = new Image
            {
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "menu_black_96.png",
                Margin = new Thickness(0)
            };
            MenuStackLayout = new StackLayout
            {
                WidthRequest = 36,
                HeightRequest = 36,
                HorizontalOptions = LayoutOptions.Start
            };
            MenuStackLayout.GestureRecognizers.Add(OnTap(MenuButtonClicked));
            MenuStackLayout.Children.Add(CreateRoundFrame(MenuButton));
            navStackLayout.Children.Add(MenuStackLayout);

            BackButton = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                Source = "back_black_96.png",
                WidthRequest = 30,
                Margin = new Thickness(-3, 0, 0, 0)
            };
            BackStackLayout = new StackLayout
            {
                WidthRequest = 36,
                HeightRequest = 36,
                HorizontalOptions = LayoutOptions.Start
            };
            BackStackLayout.GestureRecognizers.Add(OnTap(BackButtonClicked));
            BackStackLayout.Children.Add(CreateRoundFrame(BackButton));
            navStackLayout.Children.Add(BackStackLayout);
            headerGrid.Children.Add(navStackLayout);

            WeegyImage = new Image
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(0, 4, 0, 0)
            };
            WeegyStackLayout = new StackLayout { HeightRequest = 40 };
            WeegyStackLayout.Children.Add(WeegyImage);
            Grid.SetColumn(WeegyStackLayout, 1);
            headerGrid.Children.Add(WeegyStackLayout);

            AppButton = new CenterLabel
            {
                FontSize = 15,
                TextColor = Color.White,
                WidthRequest = 90,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            AppFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = 15,
                Margin = new Thickness(0),
                HeightRequest = 30,
                BorderColor = Color.Transparent,
                Content = AppButton
            };
            var appStackLayout = new StackLayout
            {
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -12, 15, 0),
                Padding = new Thickness(0)
            };
            appStackLayout.GestureRecognizers.Add(OnTap(AppButtonTapped));
            appStackLayout.Children.Add(AppFrame);
            Grid.SetColumn(appStackLayout, 2);
            headerGrid.Children.Add(appStackLayout);
            mainGrid.Children.Add(headerGrid);

            // Title
            TitleLabel = new Label
            {
                FontSize = 15,
                TextColor = DarkTextColor,
                Margin = new Thickness(20, -2, 20, 0),
                Text = "",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(TitleLabel, 2);
            mainGrid.Children.Add(TitleLabel);

            // Range picker
            RangeGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            RangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            RangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            RangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            Grid.SetRow(RangeGrid, 2);

            var rangeTitleLabel = new Label
            {
                Text = "Range",
                FontSize = 15,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, -1, 15, 0),
                VerticalOptions = LayoutOptions.Center,
                TextColor = DarkTextColor
            };
            rangeTitleLabel.GestureRecognizers.Add(OnTap(RangeTapped2));
            Grid.SetColumn(rangeTitleLabel, 0);
            RangeGrid.Children.Add(rangeTitleLabel);

            RangeBoxView = new BoxView
            {
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 0.1
            };
            Grid.SetColumn(RangeBoxView, 1);
            RangeGrid.Children.Add(RangeBoxView);

            RangeStackLayout = new StackLayout
            {
                Margin = new Thickness(0, 14, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            RangeImage0 = CreateRangeImage("0");
            RangeImage1 = CreateRangeImage("1");
            RangeImage2 = CreateRangeImage("2");
            RangeImage3 = CreateRangeImage("3");
            RangeImage4 = CreateRangeImage("4");
            RangeImage5 = CreateRangeImage("5");
            RangeImage6 = CreateRangeImage("6");
            RangeImage7 = CreateRangeImage("7");
            RangeStackLayout.Children.Add(CreateRangeItem(RangeImage0));
            RangeStackLayout.Children.Add(CreateRangeItem(RangeImage1));
            RangeStackLayout.Children.Add(CreateRangeItem(RangeImage2));
            RangeStackLayout.Children.Add(CreateRangeItem(RangeImage3));
            RangeStackLayout.Children.Add(CreateRangeItem(RangeImage4));
            RangeStackLayout.Children.Add(CreateRangeItem(RangeImage5));
            RangeStackLayout.Children.Add(CreateRangeItem(RangeImage6));
            RangeStackLayout.Children.Add(CreateRangeItem(RangeImage7));
            Grid.SetColumn(RangeStackLayout, 1);
            RangeGrid.Children.Add(RangeStackLayout);

            RangeLabel = new Label
            {
                Text = "0.5 mi",
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(15, -1, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                TextColor = DarkTextColor
            };
            RangeLabel.GestureRecognizers.Add(OnTap(RangeTapped1));
            Grid.SetColumn(RangeLabel, 2);
            RangeGrid.Children.Add(RangeLabel);
            mainGrid.Children.Add(RangeGrid);

            // Intro
            IntroStackLayout = new StackLayout { Padding = new Thickness(0) };
            Grid.SetRow(IntroStackLayout, 4);

            IntroButton = new Image
            {
                HeightRequest = 20,
                Source = "close_black_96.png",
                Margin = new Thickness(0),
                Opacity = 0.5,
                WidthRequest = 20
            };
            var introCloseStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(12, 15, 0, 0)
            };
            introCloseStackLayout.GestureRecognizers.Add(OnTap(IntroButtonClicked));
            introCloseStackLayout.Children.Add(IntroButton);
            IntroStackLayout.Children.Add(introCloseStackLayout);

            IntroStackLayout1 = new StackLayout { Padding = new Thickness(40, 0, 40, 0) };
            IntroStackLayout.Children.Add(IntroStackLayout1);
            mainGrid.Children.Add(IntroStackLayout);

            // Message entry
            EntryGrid = new Grid
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                Padding = new Thickness(16, 10, 10, 0),
                RowSpacing = 0
            };
            EntryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            EntryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            EntryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            EntryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(EntryGrid, 5);

            SendImage = new Image
            {
                IsVisible = false,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 0, 10),
                HeightRequest = 256
            };
            Grid.SetRow(SendImage, 0);
            Grid.SetColumn(SendImage, 0);
            EntryGrid.Children.Add(SendImage);

            SendEntry0 = new EditorB
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40,
                Margin = new Thickness(0),
                IsVisible = true,
                BackgroundColor = EntryBackgroundColor,
                FontSize = 18
            };
            SendEntry0.Focused += EntryFocused;
            SendEntry0.Unfocused += EntryUnfocused;
            SendEntry0.SetBinding(Editor.TextProperty, "SendEntryText");
            Grid.SetRow(SendEntry0, 1);
            Grid.SetColumn(SendEntry0, 0);
            EntryGrid.Children.Add(SendEntry0);

            CloseButton = new Image
            {
                Source = "close_black_96.png",
                Margin = new Thickness(6, 4, 0, 0),
                WidthRequest = 30,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 30
            };
            var closeStackLayout = new StackLayout();
            closeStackLayout.GestureRecognizers.Add(OnTap(CloseButtonClicked));
            closeStackLayout.Children.Add(CloseButton);
            Grid.SetRow(closeStackLayout, 0);
            Grid.SetColumn(closeStackLayout, 1);
            EntryGrid.Children.Add(closeStackLayout);

            SendButton = new Image
            {
                HeightRequest = 30,
                Source = "send_black_96.png",
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(6, 4, 0, 0),
                Opacity = 0.1
            };
            var sendStackLayout = new StackLayout();
            sendStackLayout.GestureRecognizers.Add(OnTap(SendButtonClicked));
            sendStackLayout.Children.Add(SendButton);
            Grid.SetRow(sendStackLayout, 1);
            Grid.SetColumn(sendStackLayout, 1);
            EntryGrid.Children.Add(sendStackLayout);
            mainGrid.Children.Add(EntryGrid);

            // Tab bar
            TabbarGrid = new Grid
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                Padding = new Thickness(6, 6, 6, 4),
                RowSpacing = 0
            };
            TabbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            TabbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            TabbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            TabbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            TabbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            TabbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            TabbarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            Grid.SetRow(TabbarGrid, 6);

            PhotoGrid = new Grid { Padding = new Thickness(10, 0, 0, 0) };
            PhotoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            PhotoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            PhotoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            PhotoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            Grid.SetColumn(PhotoGrid, 0);

            PhotoButton = CreateTabImage("photo2_black_96.png", 30, 0.8);
            var photoStackLayout = new StackLayout();
            photoStackLayout.GestureRecognizers.Add(OnTap(PhotoButtonClicked));
            photoStackLayout.Children.Add(PhotoButton);
            Grid.SetColumn(photoStackLayout, 0);
            PhotoGrid.Children.Add(photoStackLayout);

            CameraButton = CreateTabImage("camera2_black_96.png", 30, 0.8);
            Grid.SetColumn(CameraButton, 1);
            var cameraStackLayout = new StackLayout();
            cameraStackLayout.GestureRecognizers.Add(OnTap(CameraButtonClicked));
            cameraStackLayout.Children.Add(CameraButton);
            Grid.SetColumn(cameraStackLayout, 1);
            PhotoGrid.Children.Add(cameraStackLayout);

            StartLabel = new Label
            {
                FontSize = 17,
                Margin = new Thickness(0),
                IsVisible = false,
                Text = "New",
                TextColor = DarkTextColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            StartLabel.GestureRecognizers.Add(OnTap(StartTapped));
            Grid.SetColumn(StartLabel, 2);
            PhotoGrid.Children.Add(StartLabel);

            LeaveLabel = new Label
            {
                FontSize = 17,
                Margin = new Thickness(0),
                IsVisible = false,
                Text = "Leave",
                TextColor = DarkTextColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            LeaveLabel.GestureRecognizers.Add(OnTap(LeaveTapped));
            Grid.SetColumn(LeaveLabel, 3);
            PhotoGrid.Children.Add(LeaveLabel);
            TabbarGrid.Children.Add(PhotoGrid);

            HomeButton = CreateTabImage("home_black_96.png", 28, 1);
            NewMainImage = CreateBadgeImage();
            var homeStackLayout = new StackLayout();
            homeStackLayout.GestureRecognizers.Add(OnTap(HomeButtonClicked));
            homeStackLayout.Children.Add(HomeButton);
            homeStackLayout.Children.Add(NewMainImage);
            Grid.SetColumn(homeStackLayout, 2);
            TabbarGrid.Children.Add(homeStackLayout);

            MessageButton = CreateTabImage("message_black_96.png", 28, 0.3);
            NewNoteImage = CreateBadgeImage();
            var messageStackLayout = new StackLayout();
            messageStackLayout.GestureRecognizers.Add(OnTap(MessageButtonClicked));
            messageStackLayout.Children.Add(MessageButton);
            messageStackLayout.Children.Add(NewNoteImage);
            Grid.SetColumn(messageStackLayout, 3);
            TabbarGrid.Children.Add(messageStackLayout);

            SearchButton = CreateTabImage("search_black_96.png", 28, 0.3);
            var searchStackLayout = new StackLayout();
            searchStackLayout.GestureRecognizers.Add(OnTap(SearchButtonClicked));
            searchStackLayout.Children.Add(SearchButton);
            Grid.SetColumn(searchStackLayout, 4);
            TabbarGrid.Children.Add(searchStackLayout);

            ProfileButton = CreateTabImage("profile_black_96.png", 28, 0.3);
            var profileStackLayout = new StackLayout();
            profileStackLayout.GestureRecognizers.Add(OnTap(ProfileButtonClicked));
            profileStackLayout.Children.Add(ProfileButton);
            Grid.SetColumn(profileStackLayout, 5);
            TabbarGrid.Children.Add(profileStackLayout);
            mainGrid.Children.Add(TabbarGrid);

            WaitImage = new Image
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Source = "logo_green_1024_40.png",
                IsVisible = false
            };
            Grid.SetRow(WaitImage, 7);
            mainGrid.Children.Add(WaitImage);

            Content = mainGrid;
        }

        /// <summary>
        /// Wraps one handler in a new recognizer; each call gives a separate instance, so views
        /// never share one.
        /// </summary>
        static TapGestureRecognizer OnTap(EventHandler handler)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += handler;
            return tap;
        }

        /// <summary>
        /// A 30 by 30 icon plus 3 padding on each side makes 36, which matches the 36 by 36 host
        /// layouts, and radius 18 is half of that, so the frame draws a circle. The 0.5 opacity
        /// also fades the icon inside.
        /// </summary>
        static Frame CreateRoundFrame(View content)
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
                Content = content
            };
        }

        /// <summary>
        /// ClassId holds the step index "0" to "7", which a shared tap handler can read to tell the
        /// eight steps apart.
        /// </summary>
        static Image CreateRangeImage(string classId)
        {
            return new Image
            {
                ClassId = classId,
                HeightRequest = 12,
                WidthRequest = 12
            };
        }

        /// <summary>
        /// Every step uses the same RangeTapped handler, so the index must come from the image's
        /// ClassId. With 3 of padding on each side, 6 of the 12 width is left for the icon.
        /// </summary>
        StackLayout CreateRangeItem(Image image)
        {
            var item = new StackLayout
            {
                HeightRequest = 40,
                WidthRequest = 12,
                Padding = new Thickness(3, 0, 3, 0),
                Margin = new Thickness(0)
            };
            // The tap sender is this StackLayout, not the image, so the ClassId is on its only
            // child rather than on the sender itself.
            item.GestureRecognizers.Add(OnTap(RangeTapped));
            item.Children.Add(image);
            return item;
        }

        /// <summary>
        /// Width and height both take size, so tab icons are always square.
        /// </summary>
        static Image CreateTabImage(string source, double size, double opacity)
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

        /// <summary>
        /// The negative margin pulls the badge up and left over the tab icon above it; it starts
        /// hidden.
        /// </summary>
        static Image CreateBadgeImage()
        {
            // At 16 by 16 and aligned End, the badge is moved 32 left and 36 up from its own slot
            // below the icon.
            return new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 16,
                Source = "ball_red_36.png",
                WidthRequest = 16,
                Margin = new Thickness(-32, -36, 0, 0),
                IsVisible = false
            };
        }
    }
}
