/*
 * Shows a paged list of notes fetched from a REST service for one of several list kinds, picked by
 * a one-letter code: "n", "l", "p", "a", "q" or "h". Tab taps, filter chips, pull-to-refresh,
 * keyword search and scrolling to the end all lead into NoteListGet. It gets the device position,
 * builds a SQL query for that kind, posts it, and hands the delimited reply to NoteListGet1, which
 * parses each row and passes it to NoteListAdd. A first page is built in NoteList1 and then
 * swapped into NoteList, the ListView's source, while later pages append straight into NoteList.
 * ItemAppearing follows the scroll direction to hide or show the title and to ask for the next
 * page.
 */
using Plugin.FirebasePushNotification;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lib;
using RestService;
using Local.Helpers;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Local
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotePage : ContentPage
    {
        /// <summary>
        /// The four Show flags are static, so every NotePage instance shares them and they survive
        /// navigation. The tap handlers keep at least one flag of each pair (Text/Media,
        /// Answered/Unanswered) true.
        /// </summary>
        public static bool ShowAnsweredF = true;
        public static bool ShowMediaF = true;
        public static bool ShowTextF = true;
        public static bool ShowUnansweredF = true;
        /// <summary>
        /// True until the first load. Ini only loads while it is true, and NoteListGet clears it,
        /// so Ini does nothing after any load.
        /// </summary>
        public bool IniF = true;
        /// <summary>
        /// Set once the blur header and list margin have been set up on the first appearance where
        /// settings entry [0, 3] is non-empty.
        /// </summary>
        public bool OnAppearingF;
        /// <summary>
        /// Counts consecutive appearing rows in one direction: positive while indices rise,
        /// negative while they fall. It drops to zero when the direction changes and at every load.
        /// </summary>
        public int ItemAppearingDir;
        /// <summary>
        /// Index in NoteList of the last row that appeared; -1 before any row has appeared.
        /// </summary>
        public int ItemAppearingIndex = -1;
        /// <summary>
        /// Zero-based page index. On page 0 rows are staged in NoteList1 and swapped in; on higher
        /// pages they are appended directly to NoteList.
        /// </summary>
        public int NoteListPageI;
        /// <summary>
        /// Rows per page: page i asks for rowid i*25+1 through i*25+25.
        /// </summary>
        public int NoteListPageZ = 25;
        public double SizeMarginLeft = 6;
        public double SizeMarginIndent = 68;
        public double SizeMarginRight = 15;
        /// <summary>
        /// Widest image allowed in a row. OnAppearing1 recomputes it from the list width and caps
        /// it at SizeImageWidthMax1.
        /// </summary>
        public double SizeImageWidthMax = 384;
        public double SizeImageWidthMax1 = 384;
        /// <summary>
        /// "t" after NoteListAdd has added a row; the next ItemAppearing event then starts a
        /// 3-second pause. ItemAppearingF1 is "t" during that pause and makes ItemAppearing ignore
        /// every event.
        /// </summary>
        public string ItemAppearingF = "f";
        public string ItemAppearingF1 = "f";
        public string KeywordText = "";
        /// <summary>
        /// The list kind and place name last loaded; paging, refresh and the chip taps reuse them.
        /// ListName also becomes the text of the header row.
        /// </summary>
        public string ListF;
        public string ListName;
        /// <summary>
        /// "t" while the title and tabs are shown and "o" while they are slid away; TitleSet only
        /// animates when this changes.
        /// </summary>
        public string TabTitleF = "t";
        public Note BackNote;
        /// <summary>
        /// NoteList is bound to the ListView. NoteList1 stages a first page so the view gets the
        /// whole page in one swap instead of row by row.
        /// </summary>
        public ObservableCollection<Note> NoteList = new ObservableCollection<Note>();
        public ObservableCollection<Note> NoteList1 = new ObservableCollection<Note>();
        /// <summary>
        /// Seeded from the hash of a new GUID, so instances created close together in time get
        /// different sequences.
        /// </summary>
        public Random Rnd = new Random(Guid.NewGuid().GetHashCode());

        /// <summary>
        /// Sets up the header layout, turns off iOS row animations, binds the list, sets the chip
        /// labels and subscribes to row appearance. No data is loaded here; Ini or a tab tap does
        /// that.
        /// </summary>
        public NotePage()
        {
            InitializeComponent();

            // The top safe-area inset is passed only on iOS 11 or later, where it exists;
            // elsewhere 0 is passed. For example, VersionString "12.1" converts to 12.1, which is
            // at least 11.
            App.PageOnAppearing(this, Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(Xamarin.Essentials.DeviceInfo.VersionString) >= 11D ? Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>()).Top : 0, NewMainImage, NewNoteImage, TabbarGrid);

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SetRowAnimationsEnabled(NoteListView.On<Xamarin.Forms.PlatformConfiguration.iOS>(), false);

            NoteListView.HasUnevenRows = true;
            // Loads replace NoteList with a new collection, so each replacement must also reset
            // ItemsSource, as NoteListClear and NoteListGet1 do.
            NoteListView.ItemsSource = NoteList;

            LabelSet();

            // Subscribed once here; this handler drives the title hiding and the paging.
            NoteListView.ItemAppearing += ItemAppearing;

            BindingContext = this;
        }

        /// <summary>
        /// Forwards to OnAppearing1, which is public so the appearing setup can also be run on
        /// demand.
        /// </summary>
        protected override void OnAppearing()
        {
            OnAppearing1();
        }

        /// <summary>
        /// Recomputes the header layout, tab bar margin, badge, back buttons and image width each
        /// time the page appears, and builds the blur header only once.
        /// </summary>
        public void OnAppearing1()
        {
            // base.OnAppearing is called here rather than in the override, so a direct call to
            // OnAppearing1 also runs it.
            base.OnAppearing();

            App.PageOnAppearing(this, Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(Xamarin.Essentials.DeviceInfo.VersionString) >= 11D ? Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>()).Top : 0, NewMainImage, NewNoteImage, TabbarGrid);

            // Only the top margin changes, to App.BottomMargin; the left, right and bottom margins
            // are kept.
            TabbarGrid.Margin = new Thickness(TabbarGrid.Margin.Left, App.BottomMargin, TabbarGrid.Margin.Right, TabbarGrid.Margin.Bottom);

            // Follows App.NewNoteF, which NoteListGet clears whenever list "n" is loaded.
            NewNoteImage1.IsVisible = App.NewNoteF;

            // Back
            BackSet();

            // Title
            TitleSet("t");

            // First Load
            if (OnAppearingF == false && (string)App.SettingsA[0, 3] != "")
            {
                // Set first, so later appearances skip this block. If entry [0, 3] is still empty,
                // the block is tried again on the next appearance.
                OnAppearingF = true;

                // The blur panel's height is the top inset plus the navbar and tab heights, and
                // the panel takes its style from settings entry [21, 3].
                AppLib.BlurStackLayoutAdd(BlurStackLayout, (int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab, (string)App.SettingsA[21, 3]);
                // The negative top margin pulls the panel up over the top inset area.
                BlurStackLayout.Margin = new Thickness(0, -App.Top, 0, 0);
                ListViewMargin(true);
            }

            // Image Width
            if (NoteListView.Width != -1)
            {
                // Width is -1 until the list has been laid out, so this runs only after
                // measurement. For a width of 400: 400 - 68 - 15 = 317, under 384, so it is kept.
                // For 600: 517, capped to 384.
                SizeImageWidthMax = (int)NoteListView.Width - SizeMarginIndent - SizeMarginRight;
                SizeImageWidthMax = SizeImageWidthMax > SizeImageWidthMax1 ? SizeImageWidthMax1 : SizeImageWidthMax;
            }
        }

        /// <summary>
        /// Rows appearing tell the handler the scroll direction. Three in one direction hide or
        /// show the title, and reaching the last row while moving down loads the next page.
        /// </summary>
        void ItemAppearing(object Sender, ItemVisibilityEventArgs e)
        {
            // Every event during the pause is ignored, including the many appearances caused by
            // rows just being added.
            if (ItemAppearingF1 == "t") { return; }

            // The first event after rows were added starts the pause and is itself dropped, so
            // freshly bound rows don't count as scrolling.
            if (ItemAppearingF == "t")
            {
                Delay(3000);
                return;
            }

            int ItemAppearingIndex1 = NoteList.IndexOf((Local.Note)e.Item);

            // For example, indices 4, 5 and 6 from a direction of 0 give 1, 2 and 3, which hides
            // the title. A later 5 resets the count to 0 and then makes it -1.
            if (ItemAppearingIndex1 >= ItemAppearingIndex)
            {
                if (ItemAppearingDir < 0) { ItemAppearingDir = 0; }
                ItemAppearingDir++;
            }
            else
            {
                if (ItemAppearingDir > 0) { ItemAppearingDir = 0; }
                ItemAppearingDir--;
            }

            // Title
            if (ItemAppearingDir >= 3 && TabTitleF != "o")
            {
                TitleSet("o");
            }

            if (ItemAppearingDir <= -3 && TabTitleF != "t")
            {
                TitleSet("t");
            }

            ItemAppearingIndex = ItemAppearingIndex1;

            // Only while moving down and when the very last row appears. RequeryF false keeps the
            // incremented page index, so NoteListGet appends that page to NoteList.
            if (ItemAppearingDir > 0 && ItemAppearingIndex1 == NoteList.Count - 1)
            {
                NoteListPageI = NoteListPageI + 1;

                NoteListGet(ListF, ListName, "t", false, KeywordText);
            }
        }

        /// <summary>
        /// Called without await, so ItemAppearing returns at once while the pause runs. The Delay
        /// parameter is a length in milliseconds.
        /// </summary>
        async void Delay(int Delay)
        {
            // Set before the wait so that every event during it is dropped.
            ItemAppearingF1 = "t";
            await Task.Delay(Delay);
            // Both flags go back to "f" only after the wait, which re-arms normal direction
            // tracking.
            ItemAppearingF = "f";
            ItemAppearingF1 = "f";
        }

        /// <summary>
        /// Pulls the list up by the top inset plus the navbar and tab heights, so rows scroll
        /// beneath the header. The header row from NoteListAdd pushes the first note down.
        /// </summary>
        public void ListViewMargin(bool OnOffF)
        {
            if (OnOffF == true)
            {
                NoteListView.Margin = new Thickness(0, -((int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab), 0, 0);
            }
            else
            {
                NoteListView.Margin = new Thickness(0, -((int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab), 0, 0);
            }
        }


        /// <summary>
        /// Does the first load once, and only after App.DelayF is true. If ListF is still null,
        /// NoteListGet falls back to "n".
        /// </summary>
        public void Ini()
        {
            if (App.DelayF == true && IniF == true)
            {
                IniF = false;
                TabSet("n");
                TitleSet("t");
                NoteListGet(ListF, ListName, "t", true, "");
            }
        }

        void MenuButtonClicked(object sender, EventArgs e)
        {
            Menu.GoMenu();
        }

        void CloseButtonClicked(object sender, EventArgs e)
        {
            Menu.GoClose();
        }

        void BackButtonClicked(object sender, EventArgs e)
        {
            Menu.GoBack();
        }


        /// <summary>
        /// In the QA list this button opens the keyword prompt. Otherwise it navigates to index 6
        /// and calls the place page's NewTapped1.
        /// </summary>
        void NewButtonClicked(object sender, EventArgs e)
        {
            AppLib.HapticLight();

            if (ListF == "q")
            {
                Keyword(this);
            }
            else
            {
                Menu.Go(6);
                App.PlacePage0.NewTapped1();
            }
        }

        /// <summary>
        /// Asks for search text, starting from the current KeywordText, and runs a QA keyword
        /// search from page 0.
        /// </summary>
        public async void Keyword(Page Page0)
        {
            string[] Flds = new string[4];

            Flds = await Input.InputBox(Page0.Navigation, "Enter search words or ask a question", "", "Search text", KeywordText, true, "", "", false, "", "", false, "", -1, false, null, App.ColorApp);

            // Flds[0] holds the entered text. Null or empty returns without changing KeywordText
            // or reloading.
            if (Flds[0] == null || Flds[0] == "") { return; }

            KeywordText = Flds[0];

            // The kind is forced to "q", so a search started from any list switches to QA.
            NoteListGet("q", "", "t", true, Flds[0]);
        }


        /// <summary>
        /// In the QA list this chip toggles Answered; elsewhere it toggles Text. It then redraws
        /// the chips and reloads page 0.
        /// </summary>
        void ShowTextTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            if (ListF == "q")
            {
                ShowAnsweredF = !ShowAnsweredF;

                // Keeps one of the pair on: with Unanswered already off, turning Answered off
                // turns Unanswered back on.
                if (ShowAnsweredF == false && ShowUnansweredF == false) { ShowUnansweredF = true; }
            }
            else
            {
                ShowTextF = !ShowTextF;

                // Example: with Text on and Media off, a tap turns Text off, both are off, so
                // Media is forced on.
                if (ShowTextF == false && ShowMediaF == false) { ShowMediaF = true; }
            }

            LabelSet();

            // The keyword string passed is empty, so the "q" branch of NoteListGet clears
            // KeywordText and a running search ends.
            NoteListGet(ListF, ListName, "t", true, "");
        }


        /// <summary>
        /// Counterpart of ShowTextTapped for the second chip: Unanswered in the QA list, Media
        /// elsewhere, with the same rule that one of the pair stays on.
        /// </summary>
        void ShowMediaTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            if (ListF == "q")
            {
                ShowUnansweredF = !ShowUnansweredF;

                if (ShowAnsweredF == false && ShowUnansweredF == false) { ShowAnsweredF = true; }
            }
            else
            {
                ShowMediaF = !ShowMediaF;

                if (ShowTextF == false && ShowMediaF == false) { ShowTextF = true; }
            }

            LabelSet();

            NoteListGet(ListF, ListName, "t", true, "");
        }


        /// <summary>
        /// Sets chip visibility, colors and labels from ListF and the Show flags. A label starts
        /// with "-" when its filter is on, so a tap takes it away, and with "+" when it is off.
        /// </summary>
        void LabelSet()
        {
            // The New button area shows only for the place lists and the QA list.
            if (ListF == "p" || ListF == "a" || ListF == "q")
            {
                NewFrame.BackgroundColor = Color.FromHex(App.ColorA[2, 1]);
                NewStackLayout.IsVisible = true;
                ShowTextStackLayout.HorizontalOptions = LayoutOptions.End;
            }
            else
            {
                NewStackLayout.IsVisible = false;
                ShowTextStackLayout.HorizontalOptions = LayoutOptions.EndAndExpand;
            }

            // In the QA list the chips are Answered and Unanswered and the keyword frame takes the
            // New frame's place; elsewhere they are Text and Media.
            if (ListF == "q")
            {
                NewFrame.IsVisible = false;
                KeywordFrame.IsVisible = true;

                if (ShowAnsweredF == true)
                {
                    ShowTextFrame.BackgroundColor = Color.FromHex(App.ColorA[2, 1]);
                    ShowTextLabel.Text = "- Answered";
                }
                else
                {
                    ShowTextFrame.BackgroundColor = App.ColorButtonGrayMedium;
                    ShowTextLabel.Text = "+ Answered";
                }

                if (ShowUnansweredF == true)
                {
                    ShowMediaFrame.BackgroundColor = Color.FromHex(App.ColorA[0, 1]);
                    ShowMediaLabel.Text = "- Unanswered";
                }
                else
                {
                    ShowMediaFrame.BackgroundColor = App.ColorButtonGrayMedium;
                    ShowMediaLabel.Text = "+ Unanswered";
                }
            }
            else
            {
                NewFrame.IsVisible = true;
                KeywordFrame.IsVisible = false;

                if (ShowTextF == true)
                {
                    ShowTextFrame.BackgroundColor = Color.FromHex(App.ColorA[2, 1]);
                    ShowTextLabel.Text = "- Text";
                }
                else
                {
                    ShowTextFrame.BackgroundColor = App.ColorButtonGrayMedium;
                    ShowTextLabel.Text = "+ Text";
                }

                if (ShowMediaF == true)
                {
                    ShowMediaFrame.BackgroundColor = Color.FromHex(App.ColorA[0, 1]);
                    ShowMediaLabel.Text = "- Media";
                }
                else
                {
                    ShowMediaFrame.BackgroundColor = App.ColorButtonGrayMedium;
                    ShowMediaLabel.Text = "+ Media";
                }
            }
        }


        /// <summary>
        /// Greys out all five tabs, then marks the one whose code matches. Codes with no tab, such
        /// as "a", leave every tab grey.
        /// </summary>
        void TabSet(string F)
        {
            var TabFalse = Color.FromHex("#c0c0c0");
            var TabTrue = Color.FromHex("#000000");
            var TabFalseB = Color.FromHex("#e8e8e8");
            var TabTrueB = Color.FromHex("#000000");

            try
            {

                TabLabel0.TextColor = TabFalse;
                TabLabel1.TextColor = TabFalse;
                TabLabel2.TextColor = TabFalse;
                TabLabel3.TextColor = TabFalse;
                TabLabel4.TextColor = TabFalse;

                TabBoxView0.BackgroundColor = TabFalseB;
                TabBoxView1.BackgroundColor = TabFalseB;
                TabBoxView2.BackgroundColor = TabFalseB;
                TabBoxView3.BackgroundColor = TabFalseB;
                TabBoxView4.BackgroundColor = TabFalseB;

                // Codes map to tabs in order: "n" 0, "l" 1, "p" 2, "q" 3, "h" 4.
                switch (F)
                {
                    case "n":
                        TabLabel0.TextColor = TabTrue;
                        TabBoxView0.BackgroundColor = TabTrueB;
                        break;
                    case "l":
                        TabLabel1.TextColor = TabTrue;
                        TabBoxView1.BackgroundColor = TabTrueB;
                        break;
                    case "p":
                        TabLabel2.TextColor = TabTrue;
                        TabBoxView2.BackgroundColor = TabTrueB;
                        break;
                    case "q":
                        TabLabel3.TextColor = TabTrue;
                        TabBoxView3.BackgroundColor = TabTrueB;
                        break;
                    case "h":
                        TabLabel4.TextColor = TabTrue;
                        TabBoxView4.BackgroundColor = TabTrueB;
                        break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// App.BackF "0" shows the menu button. Any other value shows the close and back buttons
        /// instead.
        /// </summary>
        public void BackSet()
        {
            if (App.BackF == "0")
            {
                MenuStackLayout.IsVisible = true;
                CloseStackLayout.IsVisible = false;
                BackStackLayout.IsVisible = false;
            }
            else
            {
                MenuStackLayout.IsVisible = false;
                CloseStackLayout.IsVisible = true;
                BackStackLayout.IsVisible = true;
            }
        }


        /// <summary>
        /// The parameter shadows the field. Animations run only on a transition: "t" after "o"
        /// brings the tab bar, blur and tabs back; "o" after "t" hides them. Other codes are only
        /// stored.
        /// </summary>
        public void TitleSet(string TabTitleF)
        {
            switch (TabTitleF)
            {
                case "t":
                    if (this.TabTitleF == "o")
                    {
                        App.Tabbar(true, TabbarGrid);
                        BlurStackLayout.TranslateTo(0, 0, 100);
                        TabGrid.TranslateTo(0, 0, 100);
                    }
                    break;
                case "o":
                    if (this.TabTitleF == "t")
                    {
                        App.Tabbar(false, TabbarGrid);
                        // The blur slides up by the tab height only, keeping the navbar part
                        // visible, while the tab grid moves 200 units up, out of view. The 100 ms
                        // animations are not awaited.
                        BlurStackLayout.TranslateTo(0, -App.HeightTitleTab, 100);
                        TabGrid.TranslateTo(0, -200, 100);
                    }
                    break;
            }

            // Stored after the switch, so the comparisons above see the previous state.
            this.TabTitleF = TabTitleF;
        }

        /// <summary>
        /// Each tab handler loads its kind from page 0 with no place name and no keywords.
        /// </summary>
        void TabYouTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            NoteListGet("n", "", "t", true, "");
        }

        void TabHereTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            NoteListGet("l", "", "t", true, "");
        }

        void TabPlacesTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            NoteListGet("p", "", "t", true, "");
        }

        void TabQaTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            NoteListGet("q", "", "t", true, "");
        }

        void TabActiveTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();

            NoteListGet("h", "", "t", true, "");
        }


        /// <summary>
        /// Pull-to-refresh reloads the current kind and place from page 0. NoteListGet, or an early
        /// exit through NoteListClear, stops the spinner.
        /// </summary>
        void NoteListViewRefresh(object sender, EventArgs e)
        {
            NoteListGet(ListF, ListName, "t", true, "");
        }

        void PhotoButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoMainNew("p", "l");
        }

        void CameraButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoMainNew("c", "l");
        }

        /// <summary>
        /// The second code is "q" from the QA list and "l" from every other list.
        /// </summary>
        void StartTapped(object Sender, EventArgs Args)
        {
            if (ListF == "q")
            {
                Menu.GoMainNew("n", "q");
            }
            else
            {
                Menu.GoMainNew("n", "l");
            }
        }

        /// <summary>
        /// The four tab bar buttons go to tab bar indices 0 to 3.
        /// </summary>
        void HomeButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoTabbar(0);
        }

        void MessageButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoTabbar(1);
        }

        void SearchButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoTabbar(2);
        }

        void ProfileButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoTabbar(3);
        }


        /// <summary>
        /// Empties the staging list and binds NoteList to a new collection copied from it, which is
        /// therefore empty. Early exits in NoteListGet use it so stale rows disappear.
        /// </summary>
        public void NoteListClear()
        {
            NoteListClear1();

            NoteList = new ObservableCollection<Note>(NoteList1);
            NoteListView.ItemsSource = NoteList;

            // The loads that stop early clear the list here: the pull-to-refresh spinner stops too
            ListRefresh(false);
        }


        public void NoteListClear1()
        {
            NoteList1.Clear();
        }


        /// <summary>
        /// The wait image is shown only for ScrollF "t"; other scroll modes load without it.
        /// </summary>
        async void PushWait(string ScrollF)
        {
            if (ScrollF == "t")
            {
                AppLib.PushWait(WaitImage, "m");
            }
        }


        /// <summary>
        /// Hides the wait image only for ScrollF "t". Every load, including early exits, then makes
        /// this page the carousel's current page and the carousel the menu detail.
        /// </summary>
        async void PopWaitAll(string ScrollF)
        {
            if (ScrollF == "t")
            {
                AppLib.PopWaitAll();
            }

            App.MainCarousel0.CurrentPage = App.NotePage0;
            App.Menu0.Detail = App.MainCarousel0;
        }

        /// <summary>
        /// Loads page NoteListPageI of the given kind: it gets the position, builds the SQL for the
        /// kind, posts it and parses the reply. Every path ends in PopWaitAll.
        /// </summary>
        public async void NoteListGet(string ListF, string Name, string ScrollF, bool RequeryF, string Keywords)
        {
            double Latitude0 = 0;
            double Latitude1 = 0;
            double Longitude0 = 0;
            double Longitude1 = 0;
            string Query = "";

            RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

            // A missing kind falls back to "n" with no place name.
            if (ListF == null || ListF == "") { ListF = "n"; Name = ""; }

            // A full requery restarts at page 0; paging passes false and keeps the index
            // ItemAppearing has already increased.
            if (RequeryF == true) { NoteListPageI = 0; }

            // Stored before the awaits, so chip taps, refresh and paging made while this load runs
            // reuse the new kind.
            this.ListF = ListF;
            ListName = Name;

            // Snapshots of the scroll state taken before it is reset below; a first page uses them
            // to restore the scroll position.
            int ItemAppearingIndex0 = ItemAppearingIndex;
            int ItemAppearingDir0 = ItemAppearingDir;
            IniF = false;

            // Note New Common
            if (ListF == "n")
            {
                // Loading "n" clears the new-note flag. For ScrollF "t" it also hides both
                // new-note images right away.
                App.NewNoteF = false;

                if (ScrollF == "t")
                {
                    NewNoteImage.IsVisible = false;

                    NewNoteImage1.IsVisible = false;
                }
            }

            TabSet(ListF);

            PushWait(ScrollF);

            // After a load, a fresh run of downward rows is needed before the next page is
            // requested.
            ItemAppearingDir = 0;

            LabelSet();

            // A first page always shows the title and tabs again.
            if (NoteListPageI == 0)
            {
                TitleSet("t");
            }

            ListViewMargin(ShowTextF ? true : false);

            // Get Position
            Position Position0 = await App.Location0.PositionSetRetry("m");

            // Without a position no query is sent: the user is told, the list is emptied and the
            // wait image is removed.
            if (Position0 == null)
            {
                await DisplayAlert("", App.MainPage0.MessageLocation, "OK");

                NoteListClear();

                PopWaitAll(ScrollF);

                return;
            }

            // Get Data
            int Beg = NoteListPageI * NoteListPageZ + 1;
            // Example: page 2 gives Beg = 51 and End = 75. Placeholders {5} and {6} receive these.
            int End = Beg + NoteListPageZ - 1;

            // Combines chats and conversations, current and archived, that have a Chat_User row
            // for the user with CommentF 'c'. All rows are numbered by newest Update_Date.
            if (ListF == "h")
            {
                Query = @"
select * from (select *, row_number() over (order by Update_Date desc) as rowid from (
select * from
(
select
'l' as AppF,a.Chat_Id,a.User_Id,a.User_Name,a.User_Photo,a.Update_Date,a.Comment,a.Note0,a.Image_File,a.Latitude,a.Longitude,a.Comment_Count,a.Flag,'' as Flag_Comment,
b.Get_Date,b.CommentF
from Chat a
inner join Chat_User b on a.Chat_Id=b.Chat_Id
where b.User_Id='{0}' and b.CommentF='c'
) a

union all

select * from
(
select
'q' as AppF,a.Conversation_Id as Chat_Id,a.Customer_Id as User_Id,a.Customer_Name as User_Name,'' as User_Photo,a.Comment_Date as Update_Date,Cast(a.Conversation_Text as nvarchar(max)) as Comment,'' as Note0,a.Image_File,0 as Latitude,0 as Longitude,a.Comment_Count1 as Comment_Count,a.Flag,a.Flag_Comment,
b.Get_Date,b.CommentF
from Conversations a
inner join Chat_User b on a.Conversation_Id=b.Chat_Id
where b.User_Id='{0}' and b.CommentF='c' and ((a.Flag is null) or a.Flag!='d') and ((a.BlockF is null) or a.BlockF!='x')
) b

union all

select * from
(
select
'q' as AppF,a.Conversation_Id as Chat_Id,a.Customer_Id as User_Id,a.Customer_Name as User_Name,'' as User_Photo,a.Comment_Date as Update_Date,Cast(a.Conversation_Text as nvarchar(max)) as Comment,'' as Note0,a.Image_File,0 as Latitude,0 as Longitude,a.Comment_Count1 as Comment_Count,a.Flag,a.Flag_Comment,
b.Get_Date,b.CommentF
from Archive_Conversations a
inner join Chat_User b on a.Conversation_Id=b.Chat_Id
where b.User_Id='{0}' and b.CommentF='c' and ((a.Flag is null) or a.Flag!='d') and ((a.BlockF is null) or a.BlockF!='x')
) c
) as d) as e where rowid between {5} and {6}
";
            }

            // Combines every chat with a Chat_User row for the user, plus current and archived
            // conversations the user posted. The left join leaves Get_Date null when no Chat_User
            // row exists.
            if (ListF == "n")
            {
                Query = @"
select * from (select *, row_number() over (order by Update_Date desc) as rowid from (
select * from
(
select 
'l' as AppF,a.Chat_Id,a.User_Id,a.User_Name,a.User_Photo,a.Update_Date,a.Comment,a.Note0,a.Image_File,a.Latitude,a.Longitude,a.Comment_Count,a.Flag,'' as Flag_Comment,
b.Get_Date,b.CommentF
from Chat a
inner join Chat_User b on a.Chat_Id=b.Chat_Id
where b.User_Id='{0}'
) a

union all

select * from
(
select
'q' as AppF,a.Conversation_Id as Chat_Id,a.Customer_Id as User_Id,a.Customer_Name as User_Name,'' as User_Photo,a.Comment_Date as Update_Date,Cast(a.Conversation_Text as nvarchar(max)) as Comment,'' as Note0,a.Image_File,0 as Latitude,0 as Longitude,a.Comment_Count1 as Comment_Count,a.Flag,a.Flag_Comment,
b.Get_Date as Get_Date,b.CommentF
from Conversations a
left join Chat_User b on a.Conversation_Id=b.Chat_Id and b.User_Id='{0}'
where a.Customer_Id='{0}' and ((a.Flag is null) or a.Flag!='d') and ((a.BlockF is null) or a.BlockF!='x')
) b

union all

select * from
(
select 
'q' as AppF,a.Conversation_Id as Chat_Id,a.Customer_Id as User_Id,a.Customer_Name as User_Name,'' as User_Photo,a.Comment_Date as Update_Date,Cast(a.Conversation_Text as nvarchar(max)) as Comment,'' as Note0,a.Image_File,0 as Latitude,0 as Longitude,a.Comment_Count1 as Comment_Count,a.Flag,a.Flag_Comment,
b.Get_Date as Get_Date,b.CommentF
from Archive_Conversations a
left join Chat_User b on a.Conversation_Id=b.Chat_Id and b.User_Id='{0}'
where a.Customer_Id='{0}' and ((a.Flag is null) or a.Flag!='d') and ((a.BlockF is null) or a.BlockF!='x')
) c
) as d) as e where rowid between {5} and {6}
";
            }

            // Gets a range from AppServiceLocalRange for the position and setting [10, 3], turns
            // it into a latitude/longitude box, and lists chats inside it.
            if (ListF == "l")
            {
                // Coordinates are written with the invariant culture so the decimal separator is
                // "." whatever the device locale.
                List<string> Radius0 = await RestService0.Get("AppServiceLocalRange", "Latitude=" + Position0.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&Longitude=" + Position0.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&RangeMin=" + App.SettingsA[10, 3]);

                // A null or empty reply, or a first element of "Error" or "False", clears the list
                // and ends the load.
                if (Radius0 == null || Radius0.Count == 0 || Radius0[0] == "Error" || Radius0[0] == "False") { NoteListClear(); PopWaitAll(ScrollF); return; }

                // The second reply element is converted to an int and mapped through
                // MiscLocalDistanceFeetIndex to a distance in feet.
                int Feet0 = Location.MiscLocalDistanceFeetIndex(Lib.Lib.ConvertIntString(Radius0[1]));

                double Latitude = Location.MiscLocalDistanceLatitude(Feet0);
                // The longitude half-width also takes the current latitude, so the box can widen
                // in degrees away from the equator.
                double Longitude = Location.MiscLocalDistanceLongitude(Feet0, Position0.Latitude);

                // These four bounds fill placeholders {1} to {4}; the query compares with strict
                // inequalities.
                Latitude0 = Position0.Latitude - Latitude;
                Latitude1 = Position0.Latitude + Latitude;

                Longitude0 = Position0.Longitude - Longitude;
                Longitude1 = Position0.Longitude + Longitude;

                Query = @"
select * from (select *, row_number() over (order by Update_Date desc) as rowid from (
select 
'l' as AppF,a.Chat_Id,a.User_Id,a.User_Name,a.User_Photo,a.Update_Date,a.Comment,a.Note0,a.Image_File,a.Latitude,a.Longitude,a.Comment_Count,a.Flag,'' as Flag_Comment,
b.Get_Date,b.CommentF
from Chat a
left join 
(select * from Chat_User where User_Id='{0}') b
on a.Chat_Id=b.Chat_Id
where (a.Location_ContactF='l' or a.Location_ContactF='p') and a.Latitude>{1} and a.Latitude<{2} and a.Longitude>{3} and a.Longitude<{4}
) as d) as e where rowid between {5} and {6}
";
            }

            // "p" takes every saved place and "a" only the place whose Name equals Name. Chats
            // inside any chosen place's box are listed.
            if (ListF == "p" || ListF == "a")
            {
                // If the place page has no places yet, they are restored from the XML kept in
                // Settings.PlaceList.
                if (App.PlacePage0.PlaceList == null || App.PlacePage0.PlaceList.Count == 0)
                {
                    if (Settings.PlaceList != null && Settings.PlaceList != "")
                    {
                        App.PlacePage0.PlaceList = Lib.Lib.StrObjXml<ObservableCollection<Place>>(Settings.PlaceList);
                    }
                }

                if (App.PlacePage0.PlaceList == null || App.PlacePage0.PlaceList.Count == 0) { NoteListClear(); PopWaitAll(ScrollF); return; }

                string Query1 = "";

                foreach (Place Place0 in App.PlacePage0.PlaceList)
                {
                    if (ListF == "p" || Place0.Name == Name)
                    {
                        // Each chosen place adds one bounding-box condition, joined with "or".
                        if (Query1 != "") { Query1 += " or "; }

                        // Invariant culture keeps "." as the decimal separator in these inline
                        // numbers.
                        Query1 += string.Format(System.Globalization.CultureInfo.InvariantCulture, "(a.Latitude>{0} and a.Latitude<{1} and a.Longitude>{2} and a.Longitude<{3})", Place0.RangeLatitudeMin, Place0.RangeLatitudeMax, Place0.RangeLongitudeMin, Place0.RangeLongitudeMax);
                    }
                }

                Query1 = "(" + Query1 + ")";

                // The place condition is inlined here, so placeholders {1} to {4} are unused for
                // this kind.
                Query = @"select * from (select *, row_number() over (order by Update_Date desc) as rowid from ( select  'l' as AppF,a.Chat_Id,a.User_Id,a.User_Name,a.User_Photo,a.Update_Date,a.Comment,a.Note0,a.Image_File,a.Latitude,a.Longitude,a.Comment_Count,a.Flag,'' as Flag_Comment, b.Get_Date,b.CommentF from Chat a left join (select * from Chat_User where User_Id='{0}') b on a.Chat_Id=b.Chat_Id where (a.Location_ContactF='l' or a.Location_ContactF='p') and " + Query1 + ") as d) as e where rowid between {5} and {6}";
            }

            if (ListF == "q")
            {
                // Always excludes rows whose Flag is 'd' or whose BlockF is 'x'; a null counts as
                // passing.
                string Where = " where (((a.Flag is null) or a.Flag!='d') and ((a.BlockF is null) or a.BlockF!='x')) ";

                if (Keywords != null && Keywords != "")
                {
                    KeywordFrame.BackgroundColor = Color.FromHex(App.ColorA[2, 1]);

                    string Keywords1 = Keywords;
                    // The string is trimmed after the helper runs. Example from "cheap  flights":
                    // each word is quoted, giving "cheap"  "flights", then the whitespace run
                    // becomes " and ", giving "cheap" and "flights" for CONTAINS.
                    Keywords1 = Lib.Lib.MiscTransRemoveNonalphanumeric(Keywords1).Trim();
                    Keywords1 = System.Text.RegularExpressions.Regex.Replace(Keywords1, @"(\w+)", @"""$1""", RegexOptions.Singleline);
                    Keywords1 = Regex.Replace(Keywords1, @"\s+", " and ", RegexOptions.Singleline);
                    Where += " and contains (fts.conversation_text, '" + Keywords1 + "') ";
                }
                else
                {
                    KeywordText = "";
                    KeywordFrame.BackgroundColor = App.ColorButtonGrayMedium;
                }

                // An answered question has Comment_Count1 above 1 and an unanswered one below 2.
                // With both chips on, no count condition is added.
                if (ShowAnsweredF == true && ShowUnansweredF == false)
                {
                    Where += " and a.Comment_Count1>1 ";
                }

                if (ShowAnsweredF == false && ShowUnansweredF == true)
                {
                    Where += " and a.Comment_Count1<2 ";
                }

                // A keyword search uses only Archive_Conversations, joined to itself as fts for
                // the full-text match. Without keywords the current and archived tables are
                // combined.
                if (Keywords != null && Keywords != "")
                {
                    Query = @"
select * from (select *, row_number() over (order by Update_Date desc) as rowid from (
select
'q' as AppF,a.Conversation_Id as Chat_Id,a.Customer_Id as User_Id,a.Customer_Name as User_Name,'' as User_Photo,a.Comment_Date as Update_Date,a.Conversation_Text as Comment,'' as Note0,a.Image_File,0 as Latitude,0 as Longitude,a.Comment_Count1 as Comment_Count,a.Flag,a.Flag_Comment,
b.Get_Date as Get_Date,b.CommentF
from Archive_Conversations a INNER HASH JOIN Archive_Conversations fts ON fts.Conversation_Id = a.Conversation_Id
left join Chat_User b on a.Conversation_Id=b.Chat_Id and b.User_Id='{0}'" + Where + @") b ) as c where rowid between {5} and {6}
";
                }
                else
                {
                    Query = @"
select * from (select *, row_number() over (order by Update_Date desc) as rowid from (
select * from
(
select
'q' as AppF,a.Conversation_Id as Chat_Id,a.Customer_Id as User_Id,a.Customer_Name as User_Name,'' as User_Photo,a.Comment_Date as Update_Date,a.Conversation_Text as Comment,'' as Note0,a.Image_File,0 as Latitude,0 as Longitude,a.Comment_Count1 as Comment_Count,a.Flag,a.Flag_Comment,
b.Get_Date as Get_Date,b.CommentF
from Conversations a
left join Chat_User b on a.Conversation_Id=b.Chat_Id and b.User_Id='{0}'" + Where + @") a

union all

select * from
(
select
'q' as AppF,a.Conversation_Id as Chat_Id,a.Customer_Id as User_Id,a.Customer_Name as User_Name,'' as User_Photo,a.Comment_Date as Update_Date,a.Conversation_Text as Comment,'' as Note0,a.Image_File,0 as Latitude,0 as Longitude,a.Comment_Count1 as Comment_Count,a.Flag,a.Flag_Comment,
b.Get_Date as Get_Date,b.CommentF
from Archive_Conversations a
left join Chat_User b on a.Conversation_Id=b.Chat_Id and b.User_Id='{0}'" + Where + @") b
) as d) as e where rowid between {5} and {6}
";
                }
            }

            // Names and types for the columns in select order. NoteListGet1 reads columns by
            // position (0 AppF to 15 CommentF), so the query, this list and those indices must
            // agree.
            string ListData = "AppF|string|Chat_Id|string|User_Id|string|User_Name|string|User_Photo|string|Update_Date|datetime|Comment|custom0|Note0|string|Image_File|string|Latitude|double|Longitude|double|Comment_Count|int32|Flag|string|Flag_Comment|string|Get_Date|datetime|CommentF|string";

            // Format fills {0} with the user id, {1}-{4} with the box (all 0 except for "l"), and
            // {5}-{6} with the row range. The query is then URL-encoded into the request body.
            List<string> Items0 = await RestService0.Post("AppServiceGet_A", "<Key>" + App.KeyMethod + "</Key><Query>" + WebUtility.UrlEncode(string.Format(System.Globalization.CultureInfo.InvariantCulture, Query, App.UserId, Latitude0, Latitude1, Longitude0, Longitude1, Beg, End)) + "</Query><Data>" + ListData + "</Data><F>e</F>");

            // Staging is cleared only once the reply is back, just before parsing.
            NoteListClear1();

            // The second reply element holds the rows. On failure nothing is parsed, so the
            // visible list keeps what it showed before.
            if (Items0 != null && Items0.Count != 0 && Items0[0] != "Error")
            {
                NoteListGet1(Items0[1], Position0);

                if (NoteListPageI == 0)
                {
                    // A first page restores the scroll position. "t" goes to the top; "c" goes to
                    // the row after the saved index, aligned at the end if the last direction was
                    // downward, else at the start.
                    Scroll(ScrollF, ItemAppearingIndex0 + 1, ItemAppearingDir0 > 0 ? ScrollToPosition.End : ScrollToPosition.Start);
                }
            }

            ListRefresh(false);

            PopWaitAll(ScrollF);
        }

        /// <summary>
        /// Only false does anything: it stops the pull-to-refresh spinner; true is ignored.
        /// </summary>
        public void ListRefresh(bool OnOffF)
        {
            if (OnOffF == false && NoteListView != null)
            {
                NoteListView.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Splits the reply into rows on "[r]" and columns on "[c]", builds the location text, and
        /// adds rows through NoteListAdd. A first page is swapped into the view at the end.
        /// </summary>
        public async void NoteListGet1(string Data, Position Position0)
        {
            string PlaceName;

            String[] Rows = Data.Split(new string[] { "[r]" }, StringSplitOptions.None);

            foreach (String Row in Rows)
            {
                // Empty pieces, such as one after a trailing separator, are skipped.
                if (Row.Length == 0) { continue; }

                String[] Cols = Row.Split(new string[] { "[c]" }, StringSplitOptions.None);

                // For QA rows, column 7 (Note0, always empty for them) is replaced with a fixed
                // label.
                if (Cols[0] == "q") { Cols[7] = "QA Question"; }

                DateTime UpdateDate = Lib.Lib.ConvertDateTimeString(Cols[5]);
                DateTime GetDate = Lib.Lib.ConvertDateTimeString(Cols[14]);
                int CommentCount = Lib.Lib.ConvertIntString(Cols[11]);

                string Location0 = "";

                // Distance is shown only when the device position is nonzero and the row has
                // nonzero coordinates. QA rows carry 0, so they never get a location.
                if (Position0 != null && Position0.Latitude != 0 && Position0.Longitude != 0 && Cols[9] != null && Cols[9] != "" && Cols[9] != "0" && Cols[10] != null && Cols[10] != "" && Cols[10] != "0")
                {
                    double Latitude = Lib.Lib.ConvertDoubleString(Cols[9]);
                    double Longitude = Lib.Lib.ConvertDoubleString(Cols[10]);

                    // Awaited row by row, so rows are added in reply order, one after another.
                    PlaceName = await App.PlacePage0.PlaceGet(Latitude, Longitude);

                    // Example result: "PlaceName, " followed by the distance text; with no place
                    // name, only the distance text.
                    if (PlaceName != "") { Location0 = PlaceName + ", "; }

                    Location0 += Location.DistanceString(Location.DistanceGet(Position0.Latitude, Position0.Longitude, Latitude, Longitude), "a");
                }
                else
                {
                    Location0 = "";
                }

                ArrayList ImageFile;

                // Images are kept when Media is on, or always in the QA list. Otherwise they are
                // set to null so NoteListAdd sees text-only rows.
                if (ShowMediaF == true || ListF == "q")
                {
                    ImageFile = Lib.Lib.ArraySplit(Cols[8], ",");
                }
                else
                {
                    ImageFile = null;
                }

                // A row is added only when BlockListChk returns true for its user id in column 2.
                if (App.MainPage0.BlockListChk(Cols[2]))
                {
                    // The row is marked new when UpdateDate is later than the user's Get_Date from
                    // column 14. Column 6 becomes the text and column 15 the CommentF.
                    NoteListAdd(Cols[0], "", Cols[2], Cols[3], Cols[4], Cols[6], Cols[7], UpdateDate, Location0, Cols[1], UpdateDate > GetDate, ImageFile, CommentCount, Cols[15], Cols[12], Cols[13]);
                }
            }

            // Only a first page is swapped in here; later pages were added straight into NoteList.
            if (NoteListPageI == 0)
            {
                NoteList = new ObservableCollection<Note>(NoteList1);
                NoteListView.ItemsSource = NoteList;
            }
        }

        /// <summary>
        /// Applies defaults, skips duplicates and filtered rows, adds the header row ahead of the
        /// first note on page 0, then adds the note to the list for the current page.
        /// </summary>
        public void NoteListAdd(string AppF, string InOut, string UserId, string UserName, string UserPhoto, string Text, string Note0, DateTime UpdateDate, string Location, string ChatId, bool NewF, ArrayList ImageFile, int CommentCount, string CommentF, string Flag, string Flag_Comment)
        {
            // The QA list's chips are Answered/Unanswered: the Text and Media filters leave its rows alone
            bool ShowTextF = NotePage.ShowTextF || ListF == "q", ShowMediaF = NotePage.ShowMediaF || ListF == "q";

            int Margin;
            string NewImage = "";

            // Boundary
            if (UserName == null || UserName == "") { UserName = "User"; }

            // The date is converted through DateTimeLocalUtc before it is formatted for display.
            UpdateDate = Lib.Lib.DateTimeLocalUtc(UpdateDate);

            // Rows with no text are shown as "[Photo]".
            if (Text == null || Text == "") { Text = "[Photo]"; }

            // Duplicate
            if ((NoteListPageI == 0 && NoteList1 != null) || (NoteListPageI != 0 && NoteList != null))
            {
                // Duplicates are checked by ChatId against the list being filled. Overlapping
                // pages, for example after new posts shift row numbers, don't show a chat twice.
                foreach (Note Note1 in NoteListPageI == 0 ? NoteList1 : NoteList)
                {
                    if (Note1.ChatId == ChatId) { return; }
                }
            }

            // A user seen earlier in this list keeps the same avatar image and text color.
            string[] ImageColor = NoteListAddImage(UserName);

            // Safe to take the first character because an empty name was replaced with "User"
            // above.
            string UserInitial = UserName.Substring(0, 1).ToUpper();

            string UpdateDate1 = StrDateTime.Get(UpdateDate);
            string Location1;

            if (Location != null && Location != "")
            {
                Location1 = Location + ", " + UpdateDate1;
            }
            else
            {
                Location1 = UpdateDate1;
            }

            // New rows get a marker image; CommentF "c" selects the orangered one, anything else
            // the orange one.
            if (NewF == true)
            {
                if (CommentF == "c")
                {
                    NewImage = "ball_orangered_36.png";
                }
                else
                {
                    NewImage = "ball_orange_36.png";
                }
            }

            // With Text off, rows without images are dropped; the QA list is exempt through the
            // local ShowTextF.
            if (ShowTextF == false)
            {
                if (ImageFile == null || ImageFile.Count == 0)
                {
                    return;
                }
            }

            // On Android, a list with a place name gets 20 more units of header margin.
            if (Device.RuntimePlatform == Device.Android && ListName != null && ListName != "")
            {
                Margin = 20;
            }
            else
            {
                Margin = 0;
            }

            // The header row ("m") is added only when the first real row passes every check. A
            // page where every row is filtered out leaves NoteList1 empty, with no header.
            if (NoteListPageI == 0 && NoteList1.Count == 0)
            {
                NoteList1.Add(new Note { ViewcellF = "m", Margin = App.HeightTitleNavbar + App.HeightTitleTab + Margin, Text = ListName });
            }

            // Arms the pause in ItemAppearing, so the rows being bound aren't taken as scrolling
            // or as a request for another page.
            ItemAppearingF = "t";

            // Add
            if (NoteListPageI == 0)
            {
                NoteList1.Add(new Note { AppF = AppF, InOut = InOut, UserId = UserId, UserName = UserName, UserInitial = UserInitial, UserPhoto = UserPhoto, Text = Text, Note0 = Note0, Location = Location1, UserImage = ImageColor[0], UserTextcolor = ImageColor[1], UpdateDate = UpdateDate, ChatId = ChatId, NewImage = NewImage, ImageFile = ImageFile, ShowTextF = ShowTextF, ShowMediaF = ShowMediaF, ViewcellF = "n", CommentCount = CommentCount, Flag = Flag, Flag_Comment = Flag_Comment });
            }
            else
            {
                NoteList.Add(new Note { AppF = AppF, InOut = InOut, UserId = UserId, UserName = UserName, UserInitial = UserInitial, UserPhoto = UserPhoto, Text = Text, Note0 = Note0, Location = Location1, UserImage = ImageColor[0], UserTextcolor = ImageColor[1], UpdateDate = UpdateDate, ChatId = ChatId, NewImage = NewImage, ImageFile = ImageFile, ShowTextF = ShowTextF, ShowMediaF = ShowMediaF, ViewcellF = "n", CommentCount = CommentCount, Flag = Flag, Flag_Comment = Flag_Comment });
            }
        }

        /// <summary>
        /// Returns an image and text-color pair for a user name: the pair already used by that name
        /// in the list being filled, or a new pair from PageLib.ListAddImage1.
        /// </summary>
        public string[] NoteListAddImage(string User)
        {
            string[] ImageColor = new string[2];

            if ((NoteListPageI == 0 && NoteList1 != null) || (NoteListPageI != 0 && NoteList != null))
            {
                foreach (Note Note0 in NoteListPageI == 0 ? NoteList1 : NoteList)
                {
                    if (Note0.UserName == User)
                    {
                        ImageColor[0] = Note0.UserImage;
                        ImageColor[1] = Note0.UserTextcolor;
                        return ImageColor;
                    }
                }
            }

            // Random
            ImageColor = PageLib.ListAddImage1();

            return ImageColor;
        }

        /// <summary>
        /// Keeps the given note in BackNote; nothing in this page reads it.
        /// </summary>
        public void NoteListSave(Note Note0)
        {
            BackNote = Note0;
        }

        /// <summary>
        /// "t" scrolls to the first row (the header) at the top. "c" scrolls to row i with the
        /// given alignment, only when i is within the list. An empty list is left alone.
        /// </summary>
        public void Scroll(string ScrollF, int i, ScrollToPosition ScrollToPosition0)
        {
            if (NoteList.Count == 0) { return; }

            if (ScrollF == "t")
            {
                try
                {
                    // Start
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Runs on the main thread because the ListView must be changed there;
                        // false turns off the scroll animation.
                        NoteListView.ScrollTo(NoteList[0], ScrollToPosition.Start, false);
                    });
                }
                catch { }
            }


            if (ScrollF == "c" && i > -1 && i < NoteList.Count)
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NoteListView.ScrollTo(NoteList[i], ScrollToPosition0, false);
                    });
                }
                catch { }
            }
        }

    }
}
