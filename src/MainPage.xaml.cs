/*
 * Runs a chat page that binds a list view to an observable message collection and manages three
 * pieces of UI state around it. A header switches between range, title and hidden states as the
 * user scrolls. An eight-step distance selector sits in that header. A message entry box changes
 * height and margin when focused. The constructor builds the page, picks the mode through AppSet
 * and selects a default range before binding the page to itself. Appearing re-applies margins from
 * shared App values. Most string fields act as one-letter flags compared throughout, and App.AppF
 * ("l" or "q") selects the mode every handler checks.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Lib;
using Local.Helpers;
using Plugin.Contacts;
using Plugin.Contacts.Abstractions;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Element = Xamarin.Forms.Element;
using IContainer = System.ComponentModel.IContainer;
using Page = Xamarin.Forms.Page;
using TimeSpan = System.TimeSpan;

namespace Local
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// SizeImageWidthMax is recomputed in OnAppearing1 as list width minus indent and right
        /// margin, capped at SizeImageWidthMax1; e.g. width 400 gives 400-60-15=325, which is kept
        /// because it is under 384.
        /// </summary>
        public double SizeMarginLeft = 12, SizeMarginIndent = 60, SizeMarginRight = 15, SizeImageWidthMax = 384, SizeImageWidthMax1 = 384;
        
        public int ItemAppearingIndex = -1;
        /// <summary>
        /// ItemAppearingF "t" makes the next scroll event start a 3-second pause; ItemAppearingF1
        /// stays "t" during that pause so scroll events are ignored.
        /// </summary>
        public string ItemAppearingF = "f", ItemAppearingF1 = "f";
        public string MessageLiveChatId = "", TopF = "";
        public string _SendEntryText = "";
        public string ContactTitle = "", ContactUser = "", ContactUserId = "", LocationContactF = "l";
        /// <summary>
        /// The two default texts double as placeholders: entry text is compared to them by value to
        /// tell a placeholder from typed text, leading space included.
        /// </summary>
        public string MessageAnswer = "Always provide correct and helpful answers. Good answers are more likely to receive hearts. Hearts can be redeemed in Weegy Settings.", MessageDefaultLocal = " Tap to send a message", MessageDefaultQA = " Tap to ask a question", MessageFail = "Unable to send message. Please try again.", MessageLive = "Go to video chat in Windowpane >", MessageLocation = "Please enable location services to always on for Weegy in Settings. Weegy needs your location to find people near you. Location information is anonymous and never saved.", MessageNotification = "Please enable notifications for Weegy in Settings. Weegy needs notifications to send messages.", MessageQuestion = "Weegy experts are supported by your contributions. Please send a heart if an answer is correct and helpful. Thank you.", MessageRate = "If Weegy has been helpful, please rate us at The App Store and Google Play. Thank you :)";
        public string MiscNoteParseTag = "Note";
        public string PlaceName = "";
        /// <summary>
        /// RangeTitleF is the current header state ("r", "t" or "o"); RangeTitleF1 keeps the last
        /// non-hidden state, restored when the user scrolls back up.
        /// </summary>
        public string RangeTitleF = "r", RangeTitleF1 = "r";
        public string SessionAppF = "", SessionChatId = "";
        
        //list
        public ObservableCollection<Message> ChatList = new ObservableCollection<Message>();
        public ObservableCollection<Message> ChatList1 = new ObservableCollection<Message>();
        
        //var
        public bool MessageGetF = false;
        /// <summary>
        /// Set once the blur layer has been added, so repeated appearances don't add it again.
        /// </summary>
        public bool OnAppearingF = false;
        public double PlaceLatitude = 0, PlaceLongitude = 0;
        /// <summary>
        /// ItemAppearingDir counts consecutive scroll events in one direction: positive for
        /// increasing indexes, negative for decreasing.
        /// </summary>
        public int MessageAnswerI, MessageLocationI, MessageQuestionI, ItemAppearingDir=0;
        public string TabTitleF = "o";
        public int PlaceRange;
        /// <summary>
        /// Index 0-7 of the selected distance, set only by RangeSet.
        /// </summary>
        public int Range;
        string SendFile = "";
        public string CustomerEnterKey, CustomerStatusAction, SessionConversationId, StatusTurn, BackPage;
        Media SendMedia;
        public MediaFile SendMediaFile;
        public Stream SendStream;
        public byte[] SendByte;
    
        /// <summary>
        /// ModelF "m" starts local mode without the intro; any other value shows it. RangeBeg hides
        /// all markers before RangeSet(4) selects "1 mi".
        /// </summary>
        public MainPage (string ModelF)
        {
            InitializeComponent ();
            
            App.PageBeg(this, WeegyImage, AppFrame, null);
            
            BackSet();
            if (ModelF == "m") AppSet("l", "", ""); else AppSet("l", "i", "");
            
            RangeBeg();
            RangeSet(4);
            
            ChatListView.HasUnevenRows = true;
            ChatListView.ItemsSource = ChatList;
            ChatListView.ItemAppearing += ItemAppearing;
            
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            OnAppearing1();
        }
        
        /// <summary>
        /// base.OnAppearing runs here rather than in the override, so calling this method directly
        /// also runs the base handler.
        /// </summary>
        public void OnAppearing1()
        {
            base.OnAppearing();
            
            App.NewMainF = false;
            
            // A top safe-area inset is passed only on iOS 11 or later; on every other platform or
            // version the value is 0.
            Local.App.PageOnAppearing( this, Device.RuntimePlatform == Device.iOS&&Lib.Lib.ConvertDoubleString(DeviceInfo.VersionString)>=11?this.On<iOS>().SafeAreaInsets().Top:0, NewMainImage, NewNoteImage, TabbarGrid, EntryGrid );
            
            // 52 is the collapsed entry offset above the tab bar, the same value EntryCompleted1
            // restores.
            EntryGrid.Margin = new Thickness( EntryGrid.Margin.Left, App.BottomMargin-52, EntryGrid.Margin.Right, EntryGrid.Margin.Bottom );
            TabbarGrid.Margin = new Thickness( TabbarGrid.Margin.Left, App.BottomMargin, TabbarGrid.Margin.Right, TabbarGrid.Margin.Bottom );

            BackSet();
            
            // Runs at most once, and only after settings entry [0,3] is non-empty; the blur layer
            // is then shifted up by App.Top so it covers the status area.
            if (!OnAppearingF && (string)App.SettingsA[0,3] != "") {
                OnAppearingF = true;
                AppLib.BlurStackLayoutAdd(BlurStackLayout, (int)App.Top+App.HeightTitleWeegy+App.HeightTitleTitle, (string)App.SettingsA[21,3]);
                BlurStackLayout.Margin = new Thickness{Left=0, Top=-App.Top, Right=0, Bottom=0};
            }
            
            ListViewMargin();
            
            // Width is -1 before the first layout pass, so the image width is only recomputed once
            // the list has been measured.
            if (ChatListView.Width != -1) {
                SizeImageWidthMax = (int)ChatListView.Width - SizeMarginIndent - SizeMarginRight;
                SizeImageWidthMax = SizeImageWidthMax>SizeImageWidthMax1?SizeImageWidthMax1:SizeImageWidthMax;
            }
        }
        
        void ListViewMargin()
        {
            // With TopF "1" the list is pulled up only under the title rows; otherwise it is also
            // pulled up under the App.Top area.
            if (TopF == "1") ChatListView.Margin = new Thickness{ Left=0, Top=-(App.HeightTitleWeegy+App.HeightTitleTitle), Right=0, Bottom=0 };
            else ChatListView.Margin = new Thickness{ Left=0, Top=-((int)App.Top+App.HeightTitleWeegy+App.HeightTitleTitle), Right=0, Bottom=0 };
        }
        
        /// <summary>
        /// Ignored in "q" mode. Three events in a row with rising indexes hide the header; three
        /// with falling indexes restore RangeTitleF1. For example, indexes 5, 6, 7 after 4 give
        /// counts 1, 2, 3, which hides the header and resets the count.
        /// </summary>
        void ItemAppearing(object Sender, ItemVisibilityEventArgs e)
        {
            if (App.AppF == "q") return;
            if (ItemAppearingF1 == "t") return;
            
            // Delay is not awaited, but it sets ItemAppearingF1 before its first await, so the
            // events that follow return at the check above until the pause ends.
            if (ItemAppearingF == "t") { Delay(3000); return; }
            
            int i = ChatList.IndexOf((Message)e.Item);
            // A change of direction first resets the count to 0, so one reversed event cancels the
            // progress made in the other direction.
            if (i > ItemAppearingIndex) { if (ItemAppearingDir < 0) ItemAppearingDir = 0; ItemAppearingDir+=1; } else { if (ItemAppearingDir > 0) ItemAppearingDir = 0; ItemAppearingDir-=1; }
            
            if (ItemAppearingDir >= 3) { if (RangeTitleF != "o") TitleSet("o", false); ItemAppearingDir = 0; }
            if (ItemAppearingDir <= -3) { if (RangeTitleF != RangeTitleF1) TitleSet(RangeTitleF1, true); ItemAppearingDir = 0; }
            
            // Reaching the last item passes an empty state, which only shows the tab bar and
            // leaves RangeTitleF unchanged.
            if (i >= ChatList.Count-1) TitleSet("", true);
            
            ItemAppearingIndex = i;
        }
        
        async void Delay(int Delay)
        {
            ItemAppearingF1 = "t";
            await Task.Delay(Delay);
            ItemAppearingF = "f";
            ItemAppearingF1 = "f";
        }
        
        public void BackSet()
        {
            // BackF "0" shows the menu; any other value shows the back control instead.
            if (App.BackF == "0") { MenuStackLayout.IsVisible = true;  BackStackLayout.IsVisible = false; }
            else { MenuStackLayout.IsVisible = false;  BackStackLayout.IsVisible = true; }
        }
        
        /// <summary>
        /// The parameter shadows the field, so this.RangeTitleF is the current state and
        /// RangeTitleF is the target. Animations are started without being awaited. "r" and "t"
        /// record the target in RangeTitleF1, but "o" does not, so RangeTitleF1 keeps the state to
        /// return to.
        /// </summary>
        public void TitleSet(string RangeTitleF, bool TabbarF)
        {
            switch( RangeTitleF )
            {
                case "r":
                    if (this.RangeTitleF == "o") { BlurStackLayout.TranslateTo(0, 0, 100); RangeGrid.TranslateTo(0, 0, 100); }
                    if (this.RangeTitleF == "t") { TitleLabel.TranslateTo(0, -200, 100); RangeGrid.TranslateTo(0, 0, 100); }
                    RangeTitleF1 = RangeTitleF;
                    break;
                case "t":
                    if (this.RangeTitleF == "o") { App.Tabbar(true, TabbarGrid, EntryGrid); }
                    if (this.RangeTitleF == "o") { BlurStackLayout.TranslateTo(0, 0, 100); TitleLabel.TranslateTo(0, 0, 100); }
                    if (this.RangeTitleF == "r") { App.Tabbar(true, TabbarGrid, EntryGrid); TitleLabel.TranslateTo(0, 0, 100); RangeGrid.TranslateTo(0, -200, 100); }
                    RangeTitleF1 = RangeTitleF;
                    break;
                case "o":
                    if (this.RangeTitleF == "r") { App.Tabbar(false, TabbarGrid, EntryGrid); BlurStackLayout.TranslateTo(0, -App.HeightTitleTitle, 100); RangeGrid.TranslateTo(0, -200, 100); }
                    if (this.RangeTitleF == "t") { App.Tabbar(false, TabbarGrid, EntryGrid); BlurStackLayout.TranslateTo(0, -App.HeightTitleTitle, 100); TitleLabel.TranslateTo(0, -200, 100); }
                    break;
            }
            // The tab bar is updated only on a real state change or an empty target, which avoids
            // repeated toggles when the same state is requested.
            if (RangeTitleF != this.RangeTitleF || RangeTitleF == "") App.Tabbar(TabbarF, TabbarGrid, EntryGrid);
            if (RangeTitleF != "") this.RangeTitleF = RangeTitleF;
        }
        
        public string SendEntryText
        {
            get { return _SendEntryText; }
            // Raising the change lets the binding set up by BindingContext = this push the new
            // text to the entry.
            set { _SendEntryText = value; OnPropertyChanged("SendEntryText"); }
        }
        
        void RangeTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();
            RangeClear();
            // The tapped cell's first child is the marker image, and its ClassId holds the range
            // index as text.
            Image RangeImage = (Image)((StackLayout)Sender).Children[0];
            RangeSet(Lib.Lib.ConvertIntString(RangeImage.ClassId));
        }
        
        void RangeTapped1(object Sender, EventArgs Args)
        {
            int i = RangeClear();
            // Steps forward with wrap-around (7 becomes 8, then 0); if no marker was visible,
            // nothing is selected.
            if (i != -1) { i++; if (i == 8) i = 0; RangeSet(i); }
        }
        
        void RangeTapped2(object Sender, EventArgs Args)
        {
            int i = RangeClear();
            // Steps back with wrap-around: 0 becomes -1, then 7.
            if (i != -1) { i--; if (i == -1) i = 7; RangeSet(i); }
        }
        
        int RangeBeg()
        {
            // Assumes RangeStackLayout has at least eight children, each with an Image first.
            for (int i=0; i<8; i++) { Image RangeImage = (Image)((StackLayout)RangeStackLayout.Children[i]).Children[0]; RangeImage.IsVisible = false; RangeImage.Opacity = 0; }
            RangeBoxView.BackgroundColor = App.ColorApp;
            return -1;
        }
        
        /// <summary>
        /// Hides the first visible marker and returns its index, or -1 if none is visible; RangeSet
        /// leaves only one marker visible at a time.
        /// </summary>
        int RangeClear()
        {
            for (int i=0; i<8; i++) {
                Image RangeImage = (Image)((StackLayout)RangeStackLayout.Children[i]).Children[0];
                if (RangeImage.IsVisible){ RangeImage.Opacity = 0; RangeImage.IsVisible=false; return i; }
            }
            return -1;
        }
        
        /// <summary>
        /// i must be 0-7; any other value fails when indexing the children and has no label case.
        /// </summary>
        void RangeSet(int i)
        {
            string label = "";
            AppLib.HapticLight();
            Range = i;
            
            ((Image)((StackLayout)RangeStackLayout.Children[i]).Children[0]).Source = "ball_"+App.ColorName+"_36.png";
            ((Image)((StackLayout)RangeStackLayout.Children[i]).Children[0]).IsVisible = true;
            ((Image)((StackLayout)RangeStackLayout.Children[i]).Children[0]).Opacity = 0.4;
            switch( i )
            {
                case 0: label = "50 ft"; break;
                case 1: label = "100 ft"; break;
                case 2: label = "500 ft"; break;
                case 3: label = "0.25 mi"; break;
                case 4: label = "1 mi"; break;
                case 5: label = "10 mi"; break;
                case 6: label = "50 mi"; break;
                case 7: label = "100 mi"; break;
            }
            RangeLabel.Text = label;
        }
        
        public void EntryFocused(object Sender, EventArgs Args)
        {
            // Focus raises the entry by 130, or by 396 when the attached image is shown (130+266),
            // and grows it to height 120.
            EntryGrid.Margin = new Thickness( EntryGrid.Margin.Left, App.BottomMargin-130-(SendImage.IsVisible?266:0), EntryGrid.Margin.Right, EntryGrid.Margin.Bottom );
            SendEntry0.HeightRequest = 120;
            // Only the placeholder is cleared; typed text is kept.
            if (SendEntryText == MessageDefaultLocal || SendEntryText == MessageDefaultQA)
                Device.BeginInvokeOnMainThread(() => { SendEntryText = ""; });
            SendButtonStatus(StatusTurn);
            SendEntry0.Focus();
            IntroSet(false);
        }
        
        public void EntryUnfocused(object Sender, EventArgs Args)
        {
            // The box is collapsed first, then an empty box gets the placeholder for the current
            // mode.
            EntryCompleted1();
            if (SendEntryText == "") {
                if (App.AppF == "q") SendEntryText = MessageDefaultQA; else SendEntryText = MessageDefaultLocal;
                // An empty box disables send so the placeholder can't be sent, unless a photo is
                // attached: it goes as "[Photo]".
                if (SendStream == null) SendButtonStatus1("0");
            }
        }

        /// <summary>
        /// Replaces the entry text with the mode's placeholder whatever it held, then collapses and
        /// unfocuses the box.
        /// </summary>
        public void EntryCompleted()
        {
            EntryCompleted1();
            SendButtonStatus(StatusTurn);
            if (App.AppF == "q") SendEntryText = MessageDefaultQA; else SendEntryText = MessageDefaultLocal;
            SendEntry0.Unfocus();
        }
        
        public void EntryCompleted1()
        {
            // Collapsed position: 52 above the bottom margin, or 318 when the image preview is
            // shown.
            EntryGrid.Margin = new Thickness( EntryGrid.Margin.Left, App.BottomMargin-52-(SendImage.IsVisible?266:0), EntryGrid.Margin.Right, EntryGrid.Margin.Bottom );
            SendEntry0.HeightRequest = 40;
            SendEntry0.Unfocus();
        }

        void SendButtonStatus(string Turn)
        {
            // Sending is disabled only when App.AppF and App.AppF1 are both "q", the turn is "u"
            // and the status is "Active"; every other combination enables it.
            if (App.AppF=="q"&&App.AppF1=="q"&&Turn=="u"&&CustomerStatusAction=="Active") SendButtonStatus1("0"); else SendButtonStatus1("1");
        }
        
        void SendButtonStatus1(string F)
        {
            // Button changes are posted to the main thread; the disabled state is shown at opacity
            // 0.1.
            if (F == "1") Device.BeginInvokeOnMainThread(() => { SendButton.Opacity = 1; SendButton.IsEnabled = true; }); else Device.BeginInvokeOnMainThread(() => { SendButton.Opacity = 0.1; SendButton.IsEnabled = false; });
        }
        
        public void IntroButtonClicked(object sender, EventArgs e)
        {
            // Toggles and persists the intro flag for the current mode only, then applies it.
            if (App.AppF == "l") { Local.Helpers.Settings.IntroLocal = !Local.Helpers.Settings.IntroLocal; IntroButtonSet(Local.Helpers.Settings.IntroLocal); }
            else { Local.Helpers.Settings.IntroQa = !Local.Helpers.Settings.IntroQa; IntroButtonSet(Local.Helpers.Settings.IntroQa); }
        }
        
        public void AppButtonTapped(object sender, EventArgs e)
        {
            AppLib.HapticLight();
            // The contact and any attached media are cleared before switching, so neither carries
            // into the other mode.
            ContactSet("l", "", "", "", 0, 0, 0, "");
            SendMediaEnd();

            // The button text decides the direction: text containing "Local" switches to "q",
            // anything else to "l".
            if (AppButton.Text.IndexOf("Local") != -1) AppSet("q", "i", "s"); else AppSet("l", "i", "s");
        }
        
        /// <summary>
        /// Clears the session and live-chat state, then configures the UI for the chosen mode.
        /// IntroF "i" shows the intro. StartF "s" calls CustomerStart with the previous and the new
        /// mode. The method ends by setting turn "c" and calling EntryCompleted, which enables
        /// sending and sets the new mode's placeholder.
        /// </summary>
        public void AppSet(string App1, string IntroF, string StartF)
        {
            App.AppF1 = "q";

            // Captured before App.AppF is overwritten, so CustomerStart receives both the old and
            // the new mode.
            string AppOld = App.AppF;
        
            SessionAppF = "";
            SessionConversationId = "";
            SessionChatId = "";
            
            MessageGetF = false;
            MessageLiveChatId = "";
            
            if (App1 == "l")
            {
                App.AppF = "l";
                AppButton.Text = "Local";
                StartLabel.IsVisible = false;
                LeaveLabel.IsVisible = false;
                PhotoButton.IsVisible = true;
                CameraButton.IsVisible = true;
                SendEntry0.Keyboard = Keyboard.Chat;
                IntroBeg(App1);
                Xamarin.Forms.DependencyService.Get<Interface0>().NotificationAlert("1");
            }
            else
            {
                App.AppF = "q";
                AppButton.Text = "QA";
                // Mode "q" forces the header into its hidden state.
                TitleSet("o", true);
                StartLabel.IsVisible = false;
                LeaveLabel.IsVisible = false;
                SendEntry0.Keyboard = Keyboard.Text;
                IntroBeg(App1);
                Xamarin.Forms.DependencyService.Get<Interface0>().NotificationAlert("0");
            }
            
            if (IntroF == "i") IntroSet(true); else IntroSet(false);
            
            if (StartF == "s") { SessionAppF=""; SessionChatId=""; CustomerStart(AppOld, App.AppF, true, "n"); }
            
            // "c" is not "u", so the SendButtonStatus call inside EntryCompleted always enables
            // the button.
            StatusTurn = "c";
            EntryCompleted();
        }
    }
}
