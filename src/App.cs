using System.Collections.Generic;
using Xamarin.Forms;
using Local.Helpers;
using Plugin.FirebasePushNotification;

namespace Local
{
    /// <summary>
    /// The application: builds every page once and keeps the state the pages share. The phone's
    /// platform creates it (new App()) and then starts it.
    /// </summary>
    public class App : Application
    {
        // Pages
        public static AboutPage AboutPage0;
        public static BlockPage BlockPage0;
        public static ForgotPage ForgotPage0;
        public static LoginPage LoginPage0;
        public static MainPage MainPage0, MainPageModal;
        public static NotePage NotePage0;
        public static PermissionPage PermissionPage0;
        public static PlacePage PlacePage0;
        public static ProfilePage ProfilePage0;
        public static SettingsPage SettingsPage0;
        public static Page SignupPage0;
        public static CarouselPage MainCarousel0;
        public static Menu Menu0;
        public static MenuMaster MenuMaster0;
        public static Location Location0;

        // State
        public static bool DebugF = false, DelayF = false, LoginF = false, NewMainF = false, NewNoteF = false, PermissionF = false, TestF = false;
        public static string AppF = "l", AppF1 = "q", BackF = "0", ProfileModalF = "n";
        public static string UserId = "", UserName = "", UserPhoto = "", Password = "";
        public static string KeyMethod = "APP_KEY_METHOD";
        public static string Build = "Build 1";

        // Links to the stores (this app and the video chat app)
        public static string UrlApple = "https://store.example/apple/local";
        public static string UrlGoogle = "https://store.example/google/local";
        public static string UrlLiveApple = "https://store.example/apple/video";
        public static string UrlLiveGoogle = "https://store.example/google/video";

        // Layout
        public static double Top = 0, BottomMargin = -40;
        public static int HeightTitleLanberix = 40, HeightTitleNavbar = 50, HeightTitleTab = 40, HeightTitleTitle = 40, HeightTitleWeegy = 40;
        public static double SizeImageWidthSmall = 384, SizeUserPhotoWidthLarge = 400, SizeUserPhotoWidthSmall = 80;

        // Look
        public static ImageSource Icon;
        public static string ColorName = "green";
        public static Color ColorApp = Color.FromHex("#53B50A");
        public static Color ColorButtonGrayLight = Color.FromHex("#e8e8e8");
        public static Color ColorButtonGrayMedium = Color.FromHex("#c0c0c0");
        // Colour name (image file part) and hex
        public static string[,] ColorA = { { "green", "#53B50A" }, { "blue", "#2196F3" }, { "orange", "#FF9900" }, { "red", "#E53935" }, { "purple", "#8E24AA" } };
        public static int ColorAZ = 5;
        // Shape name (image file part) and the colour of the initial drawn on it
        public static string[,] ShapeA = { { "ball", "#FFFFFF" }, { "square", "#FFFFFF" }, { "circle", "#000000" } };
        public static int ShapeAZ = 3;

        /// <summary>
        /// The signed-in user's Users row, laid out as ProfilePage.ProfileA: index, column, type,
        /// value, read flag, write flag, select expression.
        /// </summary>
        public static object[,] SettingsA =
        {
            { 0, "User0", "string", "", 1, 1, "" }
            , { 1, "Password", "string", "", 0, 1, "" }
            , { 2, "First_Name", "string", "", 1, 1, "" }
            , { 3, "Last_Name", "string", "", 1, 1, "" }
            , { 4, "Phone", "string", "", 1, 1, "" }
            , { 5, "Email", "string", "", 1, 1, "" }
            , { 6, "Notch_F", "string", "", 1, 1, "" }
            , { 7, "Limit_Distance", "string", "", 1, 1, "" }
            , { 8, "Limit_Frequency", "string", "", 1, 1, "" }
            , { 9, "Limit_Keyword", "nstring", "", 1, 1, "" }
            , { 10, "Limit_Distance_Location", "string", "", 1, 1, "" }
            , { 11, "Email_Flag_Ask", "string", "", 1, 1, "" }
            , { 12, "Company", "string", "", 1, 1, "" }
            , { 13, "School", "string", "", 1, 1, "" }
            , { 14, "City", "string", "", 1, 1, "" }
            , { 15, "State", "string", "", 1, 1, "" }
            , { 16, "Country", "string", "", 1, 1, "" }
            , { 17, "Bio", "nstring", "", 1, 1, "" }
            , { 18, "Settings_Image_0", "string", "", 1, 1, "" }
            , { 19, "Settings_Image_1", "string", "", 1, 1, "" }
            , { 20, "Hide_F", "string", "", 1, 1, "" }
            , { 21, "Header_Style", "string", "", 1, 1, "" }
            , { 22, "Footer_Style", "string", "", 1, 1, "" }
            , { 23, "Footer_Hide", "string", "", 1, 1, "" }
            , { 24, "Count_Heart_Receive", "int32", "", 1, 0, "" }
            , { 25, "Count_Heart_Buy", "int32", "", 1, 0, "" }
            , { 26, "Count_Heart_Sell", "int32", "", 1, 0, "" }
            , { 27, "Count_Heart_Net", "int32", "", 1, 0, "" }
            , { 28, "Count_Heart_Send", "int32", "", 1, 0, "" }
            , { 29, "Sell_F", "string", "", 1, 1, "" }
            , { 30, "Paypal", "string", "", 1, 1, "" }
            , { 31, "Count_Question", "int32", "", 1, 0, "" }
        };

        public App()
        {
            Icon = "icon_96.png";
            Location0 = new Location();

            LoginPage0 = new LoginPage();
            ForgotPage0 = new ForgotPage();
            SignupPage0 = new SignupPage();
            MainPage0 = new MainPage("n");
            NotePage0 = new NotePage();
            PlacePage0 = new PlacePage();
            ProfilePage0 = new ProfilePage("n");
            SettingsPage0 = new SettingsPage();
            BlockPage0 = new BlockPage();
            AboutPage0 = new AboutPage();
            PermissionPage0 = new PermissionPage();

            MainCarousel0 = new CarouselPage();
            MainCarousel0.Children.Add(MainPage0);
            MainCarousel0.Children.Add(NotePage0);
            MainCarousel0.Children.Add(PlacePage0);
            MainCarousel0.Children.Add(ProfilePage0);
            MainCarousel0.CurrentPageChanged += CarouselPageChanged;

            // Menu's InitializeComponent creates the master (MenuMaster0).
            Menu0 = new Menu();
            Menu0.Detail = LoginPage0;
            MainPage = Menu0;

            LoginStored();
        }

        /// <summary>
        /// Logs in with the stored login, as the login page does, then lets the tab bar and the
        /// pages' first loads go.
        /// </summary>
        async void LoginStored()
        {
            if (Settings.User0 != "" && Settings.Password != "" && await LoginPage0.Login(Settings.User0, Settings.Password))
            {
                Menu0.Detail = MainCarousel0;
                MainCarousel0.CurrentPage = MainPage0;
            }

            DelayF = true;
        }

        protected override async void OnStart()
        {
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) => PushNote(p.Data, "r");
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) => PushNote(p.Data, "o");

            if (!PermissionPage0.PermissionChk("11111"))
            {
                Menu.GoPermissionModal("11111", "s", "0");
                return;
            }

            Location0.Beg();
            await Location0.PositionSetRetry("a");
        }

        protected override void OnSleep()
        {
            Like.Write();
        }

        static void CarouselPageChanged(object sender, System.EventArgs e)
        {
            if (MainCarousel0.CurrentPage == NotePage0)
                NotePage0.Ini();

            if (MainCarousel0.CurrentPage == ProfilePage0)
                ProfilePage0.Ini();
        }

        /// <summary>
        /// A push from the server: "l" is a local chat, "q" a QA conversation. ReceivedOpened is
        /// "r" when it arrived while the app was in front, "o" when the user opened it.
        /// </summary>
        static void PushNote(IDictionary<string, object> Data, string ReceivedOpened)
        {
            if (ReceivedOpened == "r")
            {
                NewMainF = true;
                NewNoteF = true;
            }

            if (PushGet(Data, "AppF") == "l")
                MainPage0.NoteLocalCustomerWait(PushGet(Data, "ChatId"), "", ReceivedOpened);
            else
                MainPage0.NoteQaCustomerWait(PushGet(Data, "AppF1"), PushGet(Data, "ConversationId"), ReceivedOpened, PushGet(Data, "Function"));
        }

        static string PushGet(IDictionary<string, object> Data, string Key)
        {
            return Data != null && Data.ContainsKey(Key) ? Data[Key]?.ToString() ?? "" : "";
        }

        public static void PageBeg(Page Page0, Image LogoImage, Frame AppFrame, Button Button0)
        {
            LogoImage.Source = "logo_" + ColorName + ".png";

            if (AppFrame != null)
                AppFrame.BackgroundColor = ColorApp;

            if (Button0 != null)
                Button0.BackgroundColor = ColorApp;
        }

        public static void PageOnAppearing(Page Page0, double SafeTop, Image NewMainImage = null, Image NewNoteImage = null, Grid TabbarGrid = null, Grid EntryGrid = null)
        {
            Top = SafeTop;
            BottomMargin = -40;

            if (NewMainImage != null)
                NewMainImage.IsVisible = NewMainF;

            if (NewNoteImage != null)
                NewNoteImage.IsVisible = NewNoteF;

            if (TabbarGrid != null)
                Tabbar(true, TabbarGrid, EntryGrid);
        }

        /// <summary>
        /// Shows or hides the tab bar; the entry grid above it moves down into its place.
        /// </summary>
        public static void Tabbar(bool OnF, Grid TabbarGrid, Grid EntryGrid = null)
        {
            TabbarGrid.IsVisible = OnF;

            if (EntryGrid != null)
                EntryGrid.TranslationY = OnF ? 0 : -BottomMargin;
        }

        /// <summary>
        /// Ends what the user who logs out had running: the open chat, the timer, and the
        /// location reports made under their stored id.
        /// </summary>
        public static void AppEnd()
        {
            Lib.Lib.TimerStop();
            MainPage0.CustomerStart(AppF, AppF, true, "l");
            Settings.UserId = "";
        }
    }
}
