/*
 * Lets the signed-in user edit their settings and profile, with all values held in column 3 of
 * App.SettingsA under fixed row numbers. Beg copies those rows into the controls.
 * CloseButtonClicked1 copies the controls back and posts the whole array through SettingsSet, and
 * close or back navigation goes ahead only if that save succeeds. Two photo slots, 0 and 1, are
 * picked, shown, uploaded or cleared, and each change saves the array at once. PageLib0 handles
 * the header, tab and blur layer; the heart handlers update the counter rows 25 and 27 and the
 * redeem flag in row 29.
 */
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;


namespace Local
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Set on the first OnAppearing so the safe-area and blur-layer setup runs once per page
        /// instance, while the back button and title are refreshed on every appearance.
        /// </summary>
        public bool OnAppearingF = false;
        public string UserId;
        public PageLib PageLib0;
        public ProfileLib ProfileLib0;
        /// <summary>
        /// Last picked file for each photo slot, index 0 for ProfileImage0 and 1 for ProfileImage1;
        /// the stream lambdas read the array element when called, so a later pick in the same slot
        /// changes what they return.
        /// </summary>
        Plugin.Media.Abstractions.MediaFile[] MediaFile0 = new MediaFile[2];

        public SettingsPage() {
            InitializeComponent();

            // Positional arguments: the null entries fill roles this page has no control for, and
            // BlurStackLayout is passed in two positions.
            PageLib0 = new PageLib(
                null,
                null,
                MenuStackLayout,
                CloseStackLayout,
                BackStackLayout,
                BlurStackLayout,
                TabGrid,
                null,
                TabLabel0,
                TabBoxView0,
                null,
                null,
                null,
                null,
                TabStackLayout,
                300,
                BlurStackLayout,
                App.HeightTitleTab,
                null,
                0
            );
            PageLib0.BackSet();

            // Opens the page on tab "0" with the profile layout visible, the same state a tab tap
            // gives.
            TabSettingsSet();

            // Makes the page's public members available to bindings in the XAML.
            BindingContext = this;
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            PageLib0.BackSet();
            PageLib0.TitleSet("t");

            if (OnAppearingF == false) {
                OnAppearingF = true;
                // A top inset is read from SafeAreaInsets only on iOS when the version string,
                // converted to a number, is at least 11; every other case passes 0.
                App.PageOnAppearing(
                    this,
                    Device.RuntimePlatform == Device.iOS && Lib.Lib.ConvertDoubleString(DeviceInfo.VersionString) >= 11 ? On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Top : 0
                );
                // The blur layer spans the top inset plus the navbar and tab title heights, and is
                // also given row 21, the header style saved from the HeaderStyle picker.
                AppLib.BlurStackLayoutAdd(BlurStackLayout, (int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab, App.SettingsA[21, 3]?.ToString());
                // The negative margin moves the blur layer up by App.Top so it starts at the top
                // edge of the page, covering the inset area.
                BlurStackLayout.Margin = new Thickness(0, -App.Top, 0, 0);

            }
            // Runs on every appearance so the pick label matches row 18 as it is now.
            ListViewMargin();
        }
        private void ListViewMargin() {
            // The label shows only when row 18 is exactly ""; a null row gives null, which is not
            // "", so the label stays hidden.
            if (App.SettingsA[18, 3]?.ToString() != "") {
                PickLabel.IsVisible = false;
            } else {
                PickLabel.IsVisible = true;
            }
            // Shifts the profile layout up by the same height the blur layer covers; App.Top is
            // truncated by the int cast, so 44.7 counts as 44.
            ProfileStackLayout.Margin = new Thickness(0, -((int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab), 0, 0);

        }
        /// <summary>
        /// Refreshes App.SettingsA from the server for App.UserId, then fills every control; user
        /// name and password come from Helpers.Settings, not the array. It is async void, so
        /// callers cannot await it.
        /// </summary>
        public async void Beg() {


            await SettingsGet(App.UserId);
            User0.Text = Local.Helpers.Settings.User0;
            Password.Text = Local.Helpers.Settings.Password;
            FirstName.Text = App.SettingsA[2, 3]?.ToString();
            LastName.Text = App.SettingsA[3, 3]?.ToString();
            Phone.Text = App.SettingsA[4, 3]?.ToString();
            Email.Text = App.SettingsA[5, 3]?.ToString();

            Paypal.Text = App.SettingsA[30, 3]?.ToString();

            // Toggles count as on only when the row holds "1"; null or any other text is off,
            // which matches the "1" or "" that CloseButtonClicked1 writes.
            Notch.IsToggled = App.SettingsA[6, 3]?.ToString() == "1";
            LimitDistance.SelectedIndex = Lib.Lib.ConvertIntString(App.SettingsA[7, 3]?.ToString());
            LimitFrequency.IsToggled = App.SettingsA[8, 3]?.ToString() == "1";
            LimitKeyword.Text = App.SettingsA[9, 3]?.ToString();
            LimitDistanceLocation.SelectedIndex = Lib.Lib.ConvertIntString(App.SettingsA[10, 3]?.ToString());
            EmailFlagAsk.IsToggled = App.SettingsA[11, 3]?.ToString() == "1";

            Company.Text = App.SettingsA[12, 3]?.ToString();
            School.Text = App.SettingsA[13, 3]?.ToString();
            City.Text = App.SettingsA[14, 3]?.ToString();
            State.Text = App.SettingsA[15, 3]?.ToString();
            Country.Text = App.SettingsA[16, 3]?.ToString();
            Bio.Text = App.SettingsA[17, 3]?.ToString();
            Hide.IsToggled = App.SettingsA[20, 3]?.ToString() == "1";

            HeaderStyle.SelectedIndex = Lib.Lib.ConvertIntString(App.SettingsA[21, 3]?.ToString());
            FooterStyle.SelectedIndex = Lib.Lib.ConvertIntString(App.SettingsA[22, 3]?.ToString());
            FooterHide.IsToggled = App.SettingsA[23, 3]?.ToString() == "1";


            // Counter rows 24 to 28 are converted to int and then formatted with StrComma.
            CountHeartReceive.Text = (Lib.Lib.StrComma(Lib.Lib.ConvertIntString(App.SettingsA[24, 3]?.ToString())));
            CountHeartBuy.Text = (Lib.Lib.StrComma(Lib.Lib.ConvertIntString(App.SettingsA[25, 3]?.ToString())));
            CountHeartSell.Text = (Lib.Lib.StrComma(Lib.Lib.ConvertIntString(App.SettingsA[26, 3]?.ToString())));
            CountHeartNet.Text = (Lib.Lib.StrComma(Lib.Lib.ConvertIntString(App.SettingsA[27, 3]?.ToString())));
            CountHeartSend.Text = (Lib.Lib.StrComma(Lib.Lib.ConvertIntString(App.SettingsA[28, 3]?.ToString())));

            // An empty or whitespace row 18 means no photo: the add icon shows and the image is
            // cleared. Otherwise the URL is the settings base URL, "/", and the stored name.
            if (string.IsNullOrWhiteSpace(App.SettingsA[18, 3]?.ToString())) {
                PickImage.Source = "add_black_96.png";
                ProfileImage0.Source = "";
            } else {
                PickImage.Source = "clear_black_96.png";
                string url = Constants.UrlAwsSettings + "/" + App.SettingsA[18, 3];
                // The source is replaced only when its text differs from "Uri: " plus the URL, so
                // an unchanged photo is not set again on each Beg; a stream source from a recent
                // pick always differs and is replaced.
                if (ProfileImage0.Source == null || ProfileImage0.Source.ToString() != "Uri: " + url) {
                    ProfileImage0.Source = url;
                }
            }
            if (string.IsNullOrWhiteSpace(App.SettingsA[19, 3]?.ToString())) {
                PickImage1.Source = "add_black_96.png";
                ProfileImage1.Source = "";
            } else {
                PickImage1.Source = "clear_black_96.png";
                string url = Constants.UrlAwsSettings + "/" + App.SettingsA[19, 3];
                if (ProfileImage1.Source == null || ProfileImage1.Source.ToString() != "Uri: " + url) {
                    ProfileImage1.Source = url;
                }
            }


            HeartSellSet();
        }
        /// <summary>
        /// Row 29 equal to "s" marks redeeming as on, shown by an orange frame and "Redeem On"; any
        /// other value gives gray and "Tap to Redeem".
        /// </summary>
        private void HeartSellSet() {
            if (App.SettingsA[29, 3]?.ToString() == "s") {
                SellFrame.BackgroundColor = Color.FromHex("ff9900");
                SellLabel.Text = AppLib.StrLabel("Redeem On");
            } else {
                SellFrame.BackgroundColor = App.ColorButtonGrayMedium;
                SellLabel.Text = AppLib.StrLabel("Tap to Redeem");
            }
        }
        /// <summary>
        /// Loads the Users record matching UserId into App.SettingsA through AppLib.Get, and
        /// returns true once Get completes, whatever it loaded.
        /// </summary>
        public async Task<bool> SettingsGet(string UserId) {

            await AppLib.Get(App.SettingsA, "Users", "User_Id='" + UserId + "'");

            return true;
        }

        void MenuButtonClicked(object sender, EventArgs args) {
            Menu.GoMenu();
        }
        /// <summary>
        /// The page is left only after a successful save; on failure CloseButtonClicked1 has
        /// already shown the message and the page stays open.
        /// </summary>
        async void CloseButtonClicked(object sender, EventArgs args) {
            if (await CloseButtonClicked1()) {
                Menu.PopModalAsyncOne();
                Menu.Go(0);
            }
        }
        async void BackButtonClicked(object sender, EventArgs args) {
            if (await CloseButtonClicked1()) {
                Menu.GoBack();
            }
        }
        /// <summary>
        /// Writes each control back to the same row Beg reads it from, then saves. Rows 18, 19 and
        /// 24 to 29 are not written here, because the photo and heart handlers keep them. Returns
        /// false after an alert whenever the first result is not "True".
        /// </summary>
        async Task<bool> CloseButtonClicked1() {
            String[] ReturnA = new string[2];

            Local.Helpers.Settings.User0 = User0.Text;
            Local.Helpers.Settings.Password = Password.Text;

            App.UserName = User0.Text;
            App.Password = Password.Text;
            App.SettingsA[0, 3] = User0.Text;
            App.SettingsA[1, 3] = Password.Text;
            App.SettingsA[2, 3] = FirstName.Text;
            App.SettingsA[3, 3] = LastName.Text;
            // The phone number is stored with non-digits removed.
            App.SettingsA[4, 3] = Lib.Lib.MiscTransRemoveNondigit(Phone.Text);
            App.SettingsA[5, 3] = Email.Text;

            App.SettingsA[30, 3] = Paypal.Text;

            // Toggles store "1" or "", never "0".
            App.SettingsA[6, 3] = Notch.IsToggled ? "1" : "";
            // Pickers store their index as text, which is "-1" when nothing is selected.
            App.SettingsA[7, 3] = LimitDistance.SelectedIndex.ToString();
            App.SettingsA[8, 3] = LimitFrequency.IsToggled ? "1" : "";
            App.SettingsA[9, 3] = LimitKeyword.Text;
            App.SettingsA[10, 3] = LimitDistanceLocation.SelectedIndex.ToString();
            App.SettingsA[11, 3] = EmailFlagAsk.IsToggled ? "1" : "";

            App.SettingsA[12, 3] = Company.Text;
            App.SettingsA[13, 3] = School.Text;
            App.SettingsA[14, 3] = City.Text;
            App.SettingsA[15, 3] = State.Text;
            App.SettingsA[16, 3] = Country.Text;
            App.SettingsA[17, 3] = Bio.Text;
            App.SettingsA[20, 3] = Hide.IsToggled ? "1" : "";

            App.SettingsA[21, 3] = HeaderStyle.SelectedIndex.ToString();
            App.SettingsA[22, 3] = FooterStyle.SelectedIndex.ToString();
            App.SettingsA[23, 3] = FooterHide.IsToggled ? "1" : "";

            ReturnA = await SettingsSet(App.UserId);
            if (ReturnA[0] != "True") {
                await DisplayAlert("", ReturnA[1], "OK");
                return false;
            } else {
                return true;
            }
        }
        /// <summary>
        /// Picks a photo when row 18 is exactly "" and clears it otherwise, so a null row leads to
        /// a clear.
        /// </summary>
        void PickButtonClicked(object sender, EventArgs args) {
            if (App.SettingsA[18, 3]?.ToString() == "") {
                PickButtonClicked1(0);
            } else {
                ClearButtonClicked1(0);
            }
        }
        void PickButton1Clicked(object sender, EventArgs args) {
            if (App.SettingsA[19, 3]?.ToString() == "") {
                PickButtonClicked1(1);
            } else {
                ClearButtonClicked1(1);
            }
        }
        /// <summary>
        /// Fills slot i: previews the photo here and on App.ProfilePage0, stores the name from
        /// Media.FileGet in row 18 or 19, uploads it, and saves. Only slot 1 updates App.UserPhoto.
        /// A cancelled pick gives null and changes nothing; any exception is ignored.
        /// </summary>
        async void PickButtonClicked1(int i) {
            Media Media0 = new Media();

            try {
                MediaFile0[i] = await Media0.PickPhoto();
                if (MediaFile0[i] != null) {

                    string UserPhoto = "";
                    if (i == 0) {
                        // Each image gets its own lambda, so every load calls GetStream and opens
                        // a new stream.
                        ProfileImage0.Source = ImageSource.FromStream(() => { return MediaFile0[i].GetStream(); });
                        App.ProfilePage0.ProfileImage0.Source = ImageSource.FromStream(() => { return MediaFile0[i].GetStream(); });
                        UserPhoto = Media.FileGet(MediaFile0[i], 0, App.SizeImageWidthSmall);
                    } else {
                        ProfileImage1.Source = ImageSource.FromStream(() => { return MediaFile0[i].GetStream(); });
                        App.ProfilePage0.ProfileImage1.Source = ImageSource.FromStream(() => { return MediaFile0[i].GetStream(); });
                        UserPhoto = Media.FileGet(MediaFile0[i], App.SizeUserPhotoWidthLarge, App.SizeUserPhotoWidthSmall);
                    }
                    if (i == 0) {
                        App.SettingsA[18, 3] = UserPhoto;
                        PickImage.Source = "clear_black_96.png";
                    } else {
                        App.SettingsA[19, 3] = UserPhoto;
                        PickImage1.Source = "clear_black_96.png";
                        App.UserPhoto = UserPhoto;
                    }

                    // On a failed upload the row and icon go back to empty, while the previews set
                    // above keep the picked photo, and the save below still runs with the empty
                    // row.
                    if (!await Media0.UploadFileAll("settings", UserPhoto)) {
                        await DisplayAlert("", "Could not upload image.", "OK");
                        if (i == 0) {
                            App.SettingsA[18, 3] = "";
                            PickImage.Source = "add_black_96.png";
                        } else {
                            App.SettingsA[19, 3] = "";
                            PickImage1.Source = "add_black_96.png";
                            App.UserPhoto = "";
                        }
                    }

                    ListViewMargin();

                    App.ProfilePage0.ProfileLib0.ListF = null;
                    // The result of the save is not checked here.
                    await SettingsSet(App.UserId);
                }
            } catch {
            }
        }
        /// <summary>
        /// Empties slot i's row, image and icon, resets App.UserPhoto for slot 1, and saves the
        /// array.
        /// </summary>
        async void ClearButtonClicked1(int i) {
            try {
                if (i == 0) {
                    App.SettingsA[18, 3] = "";
                    ProfileImage0.Source = "";
                    PickImage.Source = "add_black_96.png";
                } else {
                    App.SettingsA[19, 3] = "";
                    ProfileImage1.Source = "";
                    PickImage1.Source = "add_black_96.png";
                    App.UserPhoto = "";
                }
                ListViewMargin();

                App.ProfilePage0.ProfileLib0.ListF = null;
                await SettingsSet(App.UserId);
            } catch {
            }
        }
        void TabSettingsTapped(object Sender, EventArgs Args) {
            TabSettingsSet();
        }
        public void TabSettingsSet() {
            PageLib0.TabSet("0");
            ProfileStackLayout.IsVisible = true;
        }

        /// <summary>
        /// Sends the user name, password, email and all of SettingsA, serialized by
        /// StrListColTypVal, to AppServiceSettingsSet, each escaped with Uri.EscapeDataString. The
        /// default result is "False" with "Settings were not saved". It turns "True" only when the
        /// first reply value is "True"; otherwise the second reply value becomes the message. An
        /// empty reply, or an exception such as a one-item reply failing at Values[1], keeps the
        /// defaults.
        /// </summary>
        public async Task<String[]> SettingsSet(string UserId) {
            String[] Return = new String[2];
            Return[0] = "False";
            Return[1] = "Settings were not saved";

            App.ProfilePage0.ProfileLib0.ListF = null;
            try {
                RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);
                List<String> Values = await RestService0.Get("AppServiceSettingsSet",
                    "Key=" + App.KeyMethod +
                    "&UserId=" + UserId +
                    "&User0=" + Uri.EscapeDataString(User0.Text) +
                    "&Password=" + Uri.EscapeDataString(Password.Text) +
                    "&Email=" + Uri.EscapeDataString(Email.Text) +
                    "&Table=Users&Query=User_Id='" + UserId + "'" +
                    "&Data=" + Uri.EscapeDataString(Lib.Lib.StrListColTypVal(App.SettingsA))
                );
                if (Values != null && Values.Count != 0) {
                    if (Values[0] == "True") {
                        Return[0] = "True";
                    } else {
                        Return[1] = Values[1];
                    }
                }
            } catch { }
            return Return;
        }

        /// <summary>
        /// A result of -1 skips the update; any other count is added to both the bought row 25 and
        /// the net row 27, so a net of 150 plus 100 shows 250. The new values reach the server only
        /// at the next save.
        /// </summary>
        async void BuyTapped(System.Object Sender, System.EventArgs Args) {
            AppLib.HapticLight();
            int Count = await Purchase.PurchaseInput(App.SettingsPage0);
            if (Count != -1) {
                App.SettingsA[25, 3] = (Lib.Lib.ConvertIntString(App.SettingsA[25, 3]?.ToString()) + Count).ToString();
                CountHeartBuy.Text = (Lib.Lib.StrComma(Lib.Lib.ConvertIntString(App.SettingsA[25, 3]?.ToString())));
                App.SettingsA[27, 3] = (Lib.Lib.ConvertIntString(App.SettingsA[27, 3]?.ToString()) + Count).ToString();
                CountHeartNet.Text = (Lib.Lib.StrComma(Lib.Lib.ConvertIntString(App.SettingsA[27, 3]?.ToString())));
            }
        }
        /// <summary>
        /// Toggles row 29. Turning it on needs a net of at least 200 in row 27: 199 shows the alert
        /// and leaves it off, 200 sets "s". The alerts are not awaited, so HeartSellSet runs at
        /// once, and the change stays in memory until the next save.
        /// </summary>
        void SellTapped(System.Object Sender, System.EventArgs Args) {
            AppLib.HapticLight();
            if (App.SettingsA[29, 3]?.ToString() == "s") {
                App.SettingsA[29, 3] = "";
            } else {
                if (Lib.Lib.ConvertIntString(App.SettingsA[27, 3]?.ToString()) < 200) {
                    DisplayAlert("", "You must have at least 200 hearts to redeem.", "OK"); ;
                    return;
                }
                App.SettingsA[29, 3] = "s";
                DisplayAlert("", "Your hearts will be redeemed. Payment will be sent to your PayPal account near the first of the month. Tap again to turn off.", "OK"); ;
            }
            HeartSellSet();
        }
    }
}
