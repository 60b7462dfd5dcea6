/*
 * Runs the sending side of the main chat page: the intro panel, each message's action menu, block
 * filtering, photo attachment and sending to either a Local chat or a QA conversation. A send goes
 * from SendButtonClicked to CustomerEnter, which shows the message in the list and then passes it
 * to LocalCustomerEnter1 or CustomerEnter1. Those post it over REST and hand the reply to
 * LocalCustomerEnterCallback or CustomerEnterCallback. Shared page state links the steps:
 * CustomerStatusAction marks an active chat, and SessionAppF, SessionChatId and
 * SessionConversationId hold the current session. CustomerEnterKey tags each send, and the Send*
 * fields hold a pending photo until a callback or the close button releases it through
 * SendMediaEnd2.
 */
using Plugin.FirebasePushNotification;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Net;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Local
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Rebuilds the intro text for the app mode: "l" picks the Local table and any other value
        /// the QA table. Each row of S is {font size, text colour hex, bottom margin, text}.
        /// </summary>
        public void IntroBeg(string App1)
        {
            int Row; object[,] S;

            if (App1 == "l")
            {
                S = new object[,] {
                        { 20, "000000", 12, "Welcome to Lanberix Local" },
                        { 17, "000000", 12, "Lanberix Local is the location-based social network for finding and messaging people near you." },
                        { 17, "000000", 40, "Select a range and send a message :)" },
                        { 12, "808080", 0, "To ask a question, switch to Lanberix QA by tapping Local above." }
                    };
            }
            else
            {
                S = new object[,] {
                        { 20, "000000", 12, "Welcome to Lanberix QA" },
                        { 17, "000000", 12, "Lanberix QA is the question and answer social network powered by an AI service and a team of live experts." },
                        { 17, "000000", 40, "Need an answer? Tap Message below and ask a question now :)" },
                        { 12, "808080", 0, "To message people near you, switch to Lanberix Local by tapping QA above." }
                    };
            };

            // Clearing first makes each opening replace the labels instead of stacking another set
            // under the old one.
            IntroStackLayout1.Children.Clear();
            // The bound 4 matches the row count of both tables, so adding or removing a row means
            // changing it too.
            for (Row = 0; Row < 4; Row++)
            {
                // Row 0 takes App.ColorApp in place of its hex value. Rows 0 and 3 get width 500,
                // while rows 1 and 2 wrap at 250. The margin cell is cast with (int), so it must
                // stay an int literal; the font size goes through Convert and accepts any number.
                Label IntroLabel = new Label
                {
                    Text = (string)S[Row, 3],
                    FontSize = Convert.ToDouble(S[Row, 0]),
                    TextColor = Row == 0 ? App.ColorApp : Color.FromHex((string)S[Row, 1]),
                    Margin = new Thickness(0, 0, 0, (int)S[Row, 2]),
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = Row == 0 || Row == 3 ? 500 : 250,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                IntroStackLayout1.Children.Add(IntroLabel);
                // Only the heading is followed by a faint 2-high divider in the app colour, and it
                // reuses the heading's bottom margin of 12.
                if (Row == 0)
                {
                    BoxView BoxView0 = new BoxView
                    {
                        Margin = new Thickness(0, 0, 0, (int)S[Row, 2]),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 2,
                        WidthRequest = 300,
                        Opacity = .1,
                        IsVisible = true,
                        Color = App.ColorApp
                    };
                    IntroStackLayout1.Children.Add(BoxView0);
                }
            }
        }


        /// <summary>
        /// Swaps the intro and the chat list, then sets the intro's expand button from the stored
        /// flag of the current app: IntroLocal for "l", IntroQa otherwise. The outer intro can
        /// therefore be visible while its text stays collapsed.
        /// </summary>
        public void IntroSet(bool On)
        {
            if (On)
            {
                IntroStackLayout.IsVisible = true;
                ChatStackLayout.IsVisible = false;
            }
            else
            {
                IntroStackLayout.IsVisible = false;
                ChatStackLayout.IsVisible = true;
            };

            if (App.AppF == "l")
                IntroButtonSet(Helpers.Settings.IntroLocal);
            else
                IntroButtonSet(Helpers.Settings.IntroQa);
        }


        public void IntroButtonSet(bool On)
        {
            // Opening sets the close icon and rebuilds the text through IntroBeg. Closing only
            // hides it, so the old labels remain until the next opening.
            if (On)
            {
                IntroButton.Source = "close_black_96.png";
                IntroStackLayout1.IsVisible = true;
                IntroBeg(App.AppF);
            }
            else
            {
                IntroButton.Source = "add_black_96.png";
                IntroStackLayout1.IsVisible = false;
            };
        }


        /// <summary>
        /// Stores the chat target that CustomerEnter and LocalCustomerEnter1 read later.
        /// LocationContactF picks public ("l"), contact ("c") or place ("p"), and for "p" the place
        /// fields supply the coordinates and range.
        /// </summary>
        public void ContactSet(string LocationContactF, string UserId, string User, string PlaceName, double Latitude, double Longitude, int Range, string Title)
        {
            this.LocationContactF = LocationContactF;
            this.ContactUserId = UserId;
            this.ContactUser = User;
            this.ContactTitle = Title;

            this.PlaceName = PlaceName;
            this.PlaceLatitude = Latitude;
            this.PlaceLongitude = Longitude;
            this.PlaceRange = Range;

            if (App.AppF == "l")
            {
                // The label is changed on the main thread, so callers may come from a background
                // continuation. TitleSet, however, runs on the calling thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    TitleLabel.Text = Title;
                });
                TitleSet("t", true);
            }
            else
            {
                // In QA mode the title is blanked and TitleSet gets "o" instead of "t".
                Device.BeginInvokeOnMainThread(() =>
                {
                    TitleLabel.Text = "";
                });
                TitleSet("o", true);
            }
        }


        /// Button Events
        public void MenuButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoMenu();
        }


        public void BackButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoBack();
        }


        /// Image Button Events
        public async System.Threading.Tasks.Task<string> UserMenuImageTapped(object Sender, EventArgs Args)
        {
            // The tapped image's parent carries the Message as its binding context. Any other
            // sender or context type throws an InvalidCastException here.
            Image Image0 = (Image)Sender;
            Message Message0 = (Message)Image0.Parent.BindingContext;
            // Whether the author is already a contact decides between "Add to Contacts" and
            // "Remove from Contacts" below.
            bool ContactDupe = Local.LocalLib.ContactGet(Message0.UserId) != null;

            string Action;
            // The menu depends on the author. A message with no UserId offers only share and copy.
            // The user's own message adds thread video chat, plus deletion for a Local message not
            // flagged "d". Anyone else's message adds messaging, contact, block and report
            // entries.
            if (String.IsNullOrEmpty(Message0.UserId))
                Action = await DisplayActionSheet(null, "Cancel", null, new string[] { "Share", "Copy Link", "Copy Text" });
            else if (Message0.UserId == App.UserId)
                if (Message0.AppF1 == "l" && Message0.Flag != "d")
                    Action = await DisplayActionSheet(null, "Cancel", null, new string[] { "Video Chat with Thread", "Share", "Copy Link", "Copy Text", "Delete Message" });
                else
                    Action = await DisplayActionSheet(null, "Cancel", null, new string[] { "Video Chat with Thread", "Share", "Copy Link", "Copy Text" });
            else
                if (ContactDupe)
                    Action = await DisplayActionSheet(null, "Cancel", null, new string[] { "Message", "Video Chat with " + Message0.UserName, "Video Chat with Thread", "Share", "Copy Link", "Copy Text", "Remove from Contacts", "Block", "Report" });
                else
                    Action = await DisplayActionSheet(null, "Cancel", null, new string[] { "Message", "Video Chat with " + Message0.UserName, "Video Chat with Thread", "Share", "Copy Link", "Copy Text", "Add to Contacts", "Block", "Report" });

            // Every choice, Cancel included, goes to LocalLib.DisplayActionSheet1 first. A false
            // return only shows an error, and the page-level steps below still run.
            if (!(await LocalLib.DisplayActionSheet1(Action, Message0.UserId, Message0.UserName, Message0.UserPhoto, Message0.ChatId, Message0.MessageId, Message0.Text)))
                await DisplayAlert("", "Error", "OK");

            if (Action == "Video Chat with " + Message0.UserName)
                LiveUser(Message0.ChatId, Message0.UserId);
            if (Action == "Video Chat with Thread")
                LiveThread(Message0.ChatId);
            // Blocking adds the user to the block page's list, and BlockRemove then drops that
            // user's messages from ChatList at once.
            if (Action == "Block")
            {
                App.BlockPage0.ListAdd(Message0.UserId, Message0.UserName);
                this.BlockRemove();
            };
            // Only deletion returns something besides "": ChatDelete gives "d" when confirmed and
            // "" when declined.
            if (Action == "Delete Message")
                return await this.ChatDelete(Message0.ChatId, Message0.MessageId, Message0.Index);
            return "";
        }


        private async System.Threading.Tasks.Task<string> ChatDelete(string ChatId, string MessageId, int MessageIndex)
        {
            // Declining returns "" and removes nothing.
            if (!(await DisplayAlert("", "Delete message?", "Yes", "No")))
                return "";

            LocalLib.ChatDelete(ChatId, MessageId, MessageIndex);            
            return "d";
        }


        /// <summary>
        /// Removes blocked users' messages from ChatList. Walking from the last index down keeps
        /// RemoveAt from shifting rows not yet visited: with rows 0..3 and a match at 2, row 3 was
        /// already checked. Null or empty ids never match, so messages without an author stay.
        /// </summary>
        public void BlockRemove()
        {
            if (App.BlockPage0.List != null)
                foreach (var Row in App.BlockPage0.List)
                    for (int I = ChatList.Count - 1; I >= 0; I--)
                        if (ChatList[I].UserId != null && ChatList[I].UserId != "" && Row.UserId != null && Row.UserId != "" && ChatList[I].UserId == Row.UserId)
                            ChatList.RemoveAt(I);
        }


        /// <summary>
        /// Same filtering as BlockRemove, applied to ChatList1.
        /// </summary>
        public void BlockRemove1()
        {
            if (App.BlockPage0.List != null)
                foreach (var Row in App.BlockPage0.List)
                    for (int I = ChatList1.Count - 1; I >= 0; I--)
                        if (ChatList1[I].UserId != null && ChatList1[I].UserId != "" && Row.UserId != null && Row.UserId != "" && ChatList1[I].UserId == Row.UserId)
                            ChatList1.RemoveAt(I);
        }


        /// <summary>
        /// Returns false when UserId is on the block list and true otherwise, including when the
        /// list is null. Blocked rows with empty ids are skipped, so a null or empty UserId always
        /// gives true.
        /// </summary>
        public bool BlockListChk(string UserId)
        {
            if (App.BlockPage0.List != null)
                foreach (var Row in App.BlockPage0.List)
                    if (Row.UserId != null && Row.UserId != "" && Row.UserId == UserId)
                        return false;
            return true;
        }


        /// Event Handlers
        private void LeaveTapped(object Sender, EventArgs Args)
        {
            AppLib.HapticLight();
            // App.BackF records where the user came from. "0", "c" and "n" restart the chat with
            // CustomerStart before leaving, "p" switches to the profile page without a restart,
            // and "o" closes a modal. Any other value goes to menu entry 0.
            switch (App.BackF)
            {
                case "0":
                    this.CustomerStart(App.AppF, App.AppF, true, "l");
                    break;
                case "c":
                    this.CustomerStart(App.AppF, App.AppF, true, "l");
                    App.Menu0.Detail = App.MainCarousel0;
                    App.MainCarousel0.CurrentPage = App.PlacePage0;
                    App.Menu0.Detail.Focus();
                    break;
                case "p":
                    App.Menu0.Detail = App.MainCarousel0;
                    App.MainCarousel0.CurrentPage = App.ProfilePage0;
                    App.Menu0.Detail.Focus();
                    break;
                case "o":
                    Menu.PopModalAsyncOne();
                    break;
                // Unlike "c" and "p", this case does not call Focus on the new detail.
                case "n":
                    this.CustomerStart(App.AppF, App.AppF, true, "l");
                    App.Menu0.Detail = App.MainCarousel0;
                    App.MainCarousel0.CurrentPage = App.NotePage0;
                    break;
                default:
                    Menu.Go(0);
                    break;
            }
        }


        /// Start Tapped, send button handler
        public void StartTapped(object sender, EventArgs e)
        {
            AppLib.HapticLight();
            this.CustomerStart(App.AppF, App.AppF, true, "n");
        }


        /// Send Button Handler
        public async void SendButtonClicked(object sender, EventArgs e)
        {
            // The send is ignored while the button is disabled, before any haptic or state change.
            if (!SendButton.IsEnabled) return;
            AppLib.HapticLight();
            
            TopF = "1";
            ListViewMargin();

            IntroSet(false);
            // CustomerEnter starts without await, so the lines below run as soon as it first
            // yields while the send is still pending. They change only the UI, leaving the Send*
            // data fields that the pending send reads.
            this.CustomerEnter();

            SendMediaEnd1();
            EntryCompleted();
            ChatListScrollBottom();
        }


        /// Send Media End Handler
        public void SendMediaEnd()
        {
            SendMediaEnd1();
        }


        /// <summary>
        /// Returns the page from the photo-preview layout to normal: full opacity and send button
        /// state "0". The entry grid goes back to App.BottomMargin - 52 from the preview's
        /// App.BottomMargin - 318, which is 266 units lower.
        /// </summary>
        public void SendMediaEnd1()
        {
            ChatStackLayout.BackgroundColor = Color.Transparent;
            ChatListView.BackgroundColor = Color.Transparent;
            ChatStackLayout.Opacity = 1.0;
            ChatListView.Opacity = 1.0;

            SendButtonStatus1("0");

            EntryGrid.Margin = new Thickness(EntryGrid.Margin.Left, App.BottomMargin - 52, EntryGrid.Margin.Right, EntryGrid.Margin.Bottom);
            SendImage.IsVisible = false;
            CloseButton.IsVisible = false;
        }


        /// Send Media End Function
        public void SendMediaEnd2()
        {
            // Releases the pending attachment. CustomerEnter and the enter requests read SendFile,
            // SendByte and SendStream, so this must run only after the send has used them; the
            // callbacks and the close button do this.
            SendFile = null;
            SendMedia = null;
            SendMediaFile = null;
            SendStream = null;
            SendByte = null;
        }


        /// Photo Button Handler
        public async void PhotoButtonClicked(object sender, EventArgs e)
        {
            AppLib.HapticLight();
            IntroSet(false);

            SendMedia = new Media();
            // On a null result nothing below runs and the page stays as it was.
            SendMediaFile = await SendMedia.PickPhoto();
            if (SendMediaFile != null)
            {
                ChatStackLayout.BackgroundColor = Color.FromHex("f0f0f0");
                ChatListView.BackgroundColor = Color.FromHex("f0f0f0");
                ChatStackLayout.Opacity = .5;
                ChatListView.Opacity = .5;

                // The send button follows StatusTurn, which CustomerEnter and
                // CustomerEnterCallback maintain.
                SendButtonStatus(StatusTurn);

                // Raises the entry grid 266 units above its normal App.BottomMargin - 52 to make
                // room for the preview.
                EntryGrid.Margin = new Thickness(EntryGrid.Margin.Left, App.BottomMargin - 318, EntryGrid.Margin.Right, EntryGrid.Margin.Bottom);
                SendImage.IsVisible = true;
                CloseButton.IsVisible = true;

                // SendFile is the value later sent as ImageFile and checked for empty in
                // CustomerEnterCallback.
                SendFile = Media.FileGet(SendMediaFile, 0, App.SizeImageWidthSmall);
                SendStream = SendMediaFile.GetStream();
                SendByte = Media.ToByteArray(SendStream);

                // Reading the bytes leaves the stream at its end, so the position is reset for the
                // preview to read the picture from the start.
                SendStream.Position = 0;
                // The factory returns the same stream object on every call.
                SendImage.Source = ImageSource.FromStream(() => { return SendStream; });

                // The upload starts as soon as a photo is chosen, before Send is tapped, and its
                // result is not checked here.
                await SendMedia.UploadFileAll("file", SendFile);
            };
        }


        /// Camera Button Handler
        public async void CameraButtonClicked(object sender, EventArgs e)
        {
            AppLib.HapticLight();
            IntroSet(false);

            SendMedia = new Media();
            // Same flow as PhotoButtonClicked, with a camera capture in place of a picked photo;
            // changes to one usually belong in both.
            SendMediaFile = await SendMedia.TakePhoto();
            if (SendMediaFile != null)
            {
                ChatStackLayout.BackgroundColor = Color.FromHex("f0f0f0");
                ChatListView.BackgroundColor = Color.FromHex("f0f0f0");
                ChatStackLayout.Opacity = .5;
                ChatListView.Opacity = .5;

                SendButtonStatus(StatusTurn);

                EntryGrid.Margin = new Thickness(EntryGrid.Margin.Left, App.BottomMargin - 318, EntryGrid.Margin.Right, EntryGrid.Margin.Bottom);
                SendImage.IsVisible = true;
                CloseButton.IsVisible = true;

                SendFile = Media.FileGet(SendMediaFile, 0, App.SizeImageWidthSmall);
                SendStream = SendMediaFile.GetStream();
                SendByte = Media.ToByteArray(SendStream);

                SendStream.Position = 0;
                SendImage.Source = ImageSource.FromStream(() => { return SendStream; });


                await SendMedia.UploadFileAll("file", SendFile);
            };
        }


        /// Close Button Handler
        public void CloseButtonClicked(object sender, EventArgs e)
        {
            // Clears the attachment data first and then the preview UI, so the photo is dropped
            // without being sent.
            this.SendMediaEnd2();
            SendMediaEnd();
        }


        /// Queue Tapped, Navigation Handlers
        private void ChatListViewTapped(object Sender, EventArgs Args)
        {
            ListView ListView0 = (ListView)Sender;
            // Clearing the selection leaves no row highlighted after a tap.
            ListView0.SelectedItem = null;
        }


        /// <summary>
        /// Home is the only tab button that leaves the photo preview open; the others close it
        /// before switching.
        /// </summary>
        private void HomeButtonClicked(object Sender, EventArgs Args)
        {
            Menu.GoTabbar(0);
        }


        private void MessageButtonClicked(object Sender, EventArgs Args)
        {
            SendMediaEnd();
            Menu.GoTabbar(1);
        }


        private void SearchButtonClicked(object Sender, EventArgs Args)
        {
            SendMediaEnd();
            Menu.GoTabbar(2);
        }


        private void ProfileButtonClicked(object Sender, EventArgs Args)
        {
            SendMediaEnd();
            Menu.GoTabbar(3);
        }


        /// Like, CustomerWait Functions
        public async void LikeSet(string ProfileId, string ChatId, string MessageId, string Comment, string Column, bool LikeF)
        {
            // The like is recorded locally before the request, and the server reply is never
            // checked, so the local state stands even if the call fails.
            Like.Set(MessageId, LikeF);

            RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);
            // Comment and the user's name are URL-encoded; the ids and the photo's file name are safe in
            // the query as they are.
            await RestService0.Get("AppServiceLocalLikeSet", "ProfileId=" + ProfileId + "&ChatId=" + ChatId + "&UserId=" + App.UserId + "&UserName=" + Uri.EscapeDataString(App.UserName) + "&UserPhoto=" + App.UserPhoto + "&MessageId=" + MessageId + "&Comment=" + WebUtility.UrlEncode(Comment) + "&Column=" + Column + "&LikeF=" + (LikeF ? "1" : "0"));
        }


        /// <summary>
        /// Handles a Local chat notification. It returns false only when the user is on the main
        /// page in an active chat, the notification names no chat and no session chat is known.
        /// Every other path returns true.
        /// </summary>
        public bool NoteLocalCustomerWait(string ChatId, string BegF, string ReceivedOpened)
        {
            if (ChatId == "" && ReceivedOpened == "" && CustomerStatusAction == "Active" && App.MainCarousel0.CurrentPage == App.MainPage0)
            {
                // A known session chat has its messages fetched again, without waiting for the
                // result.
                if (SessionChatId != "")
                    LocalCustomerWait(SessionChatId, "");
                else
                    return false;
            }
            else if (ReceivedOpened == "o")
            {
                // A chat opened from a notification ("o") is navigated to and recorded as the
                // session chat.
                Menu.GoMain("l", "l", ChatId, "", "n", "");
                SessionChatId = ChatId;
            }
            else
                LocalCustomerWait(ChatId, ReceivedOpened);

            return true;
        }


        /// <summary>
        /// QA counterpart: "o" navigates with Function and records the conversation. Otherwise
        /// CustomerWait runs, except when the page is in QA mode with AppF1 "q" and the notice
        /// belongs to a Local chat.
        /// </summary>
        public void NoteQaCustomerWait(string AppF1, string ConversationId, string ReceivedOpened, string Function)
        {
            if (ReceivedOpened == "o")
            {
                Menu.GoMain("q", AppF1, ConversationId, "", "n", Function);
                SessionConversationId = ConversationId;
            }
            else
                if (!(App.AppF == "q" && App.AppF1 == "q" && AppF1 == "l"))
                CustomerWait(AppF1, ConversationId, ReceivedOpened, Function);
        }


        /// Local And Qa Customer Enter Functions
        public async System.Threading.Tasks.Task CustomerEnter()
        {
            // The typed text is read before the permission wait: SendButtonClicked goes on and
            // puts the placeholder back meanwhile.
            string SendEntryText0 = SendEntryText;
            if (!(await this.CustomerEnterPermission())) return;
            SendEntryText = SendEntryText0;
            string ChatId, MessageId, Comment, Note = "";
            // A photo sent with no real text gets the text "[Photo]", which then also becomes its
            // Comment.
            if (SendEntryText == MessageDefaultLocal || SendEntryText == MessageDefaultQA || SendEntryText == "")
                if (SendStream != null)
                    SendEntryText = "[Photo]";
            if (!(this.CustomerEnterValid())) return;

            // Sending while not active starts a new chat: the list is cleared and the chat marked
            // active before the server replies. A failed start calls CustomerEnterTimeout1.
            bool ChatIdNew = CustomerStatusAction != "Active";
            if (CustomerStatusAction != "Active")
                ChatListClear();
            CustomerStatusAction = "Active";
            // Placeholder texts never reach the server; they become an empty Comment.
            if (SendEntryText != MessageDefaultLocal && SendEntryText != MessageDefaultQA)
                Comment = SendEntryText;
            else
                Comment = "";

            // Only the first message of a Local chat gets a Note describing its audience. For "l",
            // ContactSet also resets the target to a public chat and clears any contact and place.
            if (App.AppF == "l" && ChatIdNew)
            {
                switch (LocationContactF)
                {
                    case "l":
                        // The distance in the title comes from this.Range through
                        // Location.MiscLocalDistanceFeetIndex and DistanceString.
                        string Title = "Public message to everyone " + Location.DistanceString(Location.MiscLocalDistanceFeetIndex(Range), "w");
                        ContactSet("l", "", "", "", 0, 0, 0, Title);
                        Note = Title;
                        break;
                    case "c":
                        Note = "Private message to " + ContactUser;
                        break;
                    case "p":
                        Note = "Public message to " + PlaceName;
                        break;
                }
            }

            // A new chat gets a fresh id from CreateKey1(8). Follow-ups reuse SessionChatId, which
            // LocalCustomerEnter1 sets on success.
            if (ChatIdNew)
                ChatId = Lib.MyMiscCrypto.CreateKey1(8);
            else
                ChatId = SessionChatId;

            MessageId = Lib.MyMiscCrypto.CreateKey1(8);

            // The message is added to the list before any request, so it shows even if the send
            // later fails.
            MiscConversationTextCustomer(App.AppF == "l" ? "l" : App.AppF1, ChatId, MessageId, Comment, Note, SendFile, SendByte);
            MessageLocationI += 1;
            SendEntryText = string.Empty;
            CustomerFormatSet("u");

            // StatusTurn becomes "u" here and changes to "c" only on a "True" reply in
            // CustomerEnterCallback. The photo buttons pass it to SendButtonStatus.
            StatusTurn = "u";
            // Routing: the Local app sends on ChatId, and a Local chat inside QA mode (AppF1 "l")
            // sends on SessionConversationId. Plain QA goes to CustomerEnter1.
            if (App.AppF == "l")
                await LocalCustomerEnter1(ChatId, MessageId, Comment, Note, ChatIdNew);
            else if (App.AppF1 == "l")
                await LocalCustomerEnter1(SessionConversationId, MessageId, Comment, Note, ChatIdNew);
            else
                await CustomerEnter1(Comment, ChatIdNew);
        }


        /// <summary>
        /// Posts a Local message. BegF chooses between AppServiceLocalEnterBeg_A, which opens the
        /// chat with location data, and AppServiceLocalEnterNext_A for follow-ups. The method
        /// always returns "", and replies go through LocalCustomerEnterCallback.
        /// </summary>
        public async System.Threading.Tasks.Task<string> LocalCustomerEnter1(string ChatId, string MessageId, string Comment, string Note, bool BegF)
        {
            double Latitude = 0, Longitude = 0; int Range = 0;
            RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);
            // A new key is made for each send, though the Local requests below do not carry it.
            CustomerEnterKey = Lib.MyMiscCrypto.CreateKey1(8);
            if (BegF)
            {
                // The session is cleared before the start request, so no session chat is known
                // until a successful reply sets it again.
                SessionAppF = ""; SessionChatId = "";

                if (LocationContactF == "l" || LocationContactF == "c")
                {
                    // Without a position the chat does not start: it goes back to inactive and the
                    // user is told.
                    Plugin.Geolocator.Abstractions.Position Position0 = await App.Location0.PositionSetRetry("e");
                    if (Position0 == null) { CustomerEnterTimeout1(); await DisplayAlert("", MessageFail, "OK"); return ""; }
                    Latitude = Position0.Latitude;
                    Longitude = Position0.Longitude;
                    // Public chats use the page's range, while contact chats send the user's
                    // position with range 0.
                    if (LocationContactF == "l")
                        Range = this.Range;
                    else
                        Range = 0;
                }
                else if (LocationContactF == "p")
                {
                    // Place chats use the stored place, with no device location lookup.
                    Latitude = PlaceLatitude;
                    Longitude = PlaceLongitude;
                    Range = PlaceRange;
                }

                // Coordinates use the invariant culture, so the decimal separator is always a
                // point: 47.5 rather than "47,5" on a comma locale. The name, Comment and Note are
                // escaped, while the ids, cookie, token and ImageFile go in as they are.
                List<string> ReturnA = await RestService0.Get("AppServiceLocalEnterBeg_A", "LocationContactF=" + LocationContactF
                        + "&ChatId=" + ChatId
                        + "&UserId=" + App.UserId
                        + "&UserName=" + Uri.EscapeDataString(App.UserName)
                        + "&UserPhoto=" + (string)App.SettingsA[19, 3]
                        + "&MessageId=" + MessageId
                        + "&Comment=" + WebUtility.UrlEncode(Comment)
                        + "&Cookie=" + Helpers.Settings.Cookie
                        + "&FcmToken=" + CrossFirebasePushNotification.Current.Token
                        + "&Latitude=" + Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)
                        + "&Longitude=" + Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)
                        + "&Range=" + Range.ToString()
                        + "&ImageFile=" + SendFile
                        +"&ContactUserId=" + ContactUserId
                        + "&PublicPrivateF=" 
                        + "&Note=" + Uri.EscapeDataString(Note));

                // Success needs a non-null, non-empty reply whose first item is not "Error". Only
                // then are SessionAppF and SessionChatId set.
                if (ReturnA != null && ReturnA.Count != 0 && ReturnA[0] != "Error")
                {
                    SessionAppF = "l";
                    SessionChatId = ChatId;
                    LocalCustomerEnterCallback(ReturnA, BegF);
                }
                else
                {
                    CustomerEnterTimeout1();
                    await DisplayAlert("", MessageFail, "OK");
                }
            }
            else
            {
                List<string> ReturnA = await RestService0.Get("AppServiceLocalEnterNext_A", "AppF=" + App.AppF
                + "&ChatId=" + ChatId
                + "&UserId=" + App.UserId
                + "&UserName=" + Uri.EscapeDataString(App.UserName)
                + "&UserPhoto=" + (string)App.SettingsA[19, 3]
                + "&MessageId=" + MessageId
                + "&Comment=" + WebUtility.UrlEncode(Comment)
                + "&FcmToken=" + CrossFirebasePushNotification.Current.Token
                + "&ImageFile=" + SendFile);

                // A failed follow-up only shows an alert, and the session stays, so the next send
                // goes to the same chat.
                if (ReturnA != null && ReturnA.Count != 0 && ReturnA[0] != "Error")
                    LocalCustomerEnterCallback(ReturnA, BegF);
                else
                    await DisplayAlert("", MessageFail, "OK");
            }
            return "";
        }


        /// <summary>
        /// Starts a private contact chat outside the page's session: fresh ids, no photo,
        /// coordinates and range 0. The raw server reply goes back to the caller. Zero prints as
        /// "0" in any culture, so these values need no invariant formatting.
        /// </summary>
        public async System.Threading.Tasks.Task<List<string>> LocalEnterBeg(string Comment, string ContactUserId, string ContactUser)
        {
            double Latitude = 0, Longitude = 0; int Range = 0;
            RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

            string ChatId = Lib.MyMiscCrypto.CreateKey1(8);
            string MessageId = Lib.MyMiscCrypto.CreateKey1(8);
            string Note = "Private message to " + ContactUser;

            return await RestService0.Get("AppServiceLocalEnterBeg_A", "LocationContactF=c"
                + "&ChatId=" + ChatId
                + "&UserId=" + App.UserId
                + "&UserName=" + Uri.EscapeDataString(App.UserName)
                + "&UserPhoto=" + (string)App.SettingsA[19, 3]
                + "&MessageId=" + MessageId
                + "&Comment=" + WebUtility.UrlEncode(Comment)
                + "&Cookie=" + Helpers.Settings.Cookie
                + "&FcmToken=" + CrossFirebasePushNotification.Current.Token
                + "&Latitude=" + Latitude
                + "&Longitude=" + Longitude
                + "&Range=" + Range
                + "&ImageFile="
                + "&ContactUserId=" + ContactUserId
                + "&PublicPrivateF="
                + "&Note=" + Uri.EscapeDataString(Note));
        }


        /// <summary>
        /// QA counterpart of LocalCustomerEnter1, with the same success test on the reply. Here
        /// CustomerEnterKey is sent as Key, and CustomerEnterCallback accepts only a reply whose
        /// ReturnA[8] equals the current key.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CustomerEnter1(string Comment, bool BegF)
        {
            RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);
            CustomerEnterKey = Lib.MyMiscCrypto.CreateKey1(8);
            if (BegF)
            {
                SessionAppF = "";
                SessionConversationId = "";
                List<string> ReturnA = await RestService0.Get("AppServiceCustomerEnterBeg_A", "CustomerId=" + App.UserId + "&CustomerName=" + Uri.EscapeDataString(App.UserName) + "&Comment=" + WebUtility.UrlEncode(Comment) + "&Cookie=" + Helpers.Settings.Cookie + "&Key=" + CustomerEnterKey + "&FcmToken=" + CrossFirebasePushNotification.Current.Token + "&ImageFile=" + SendFile);
                if (ReturnA != null && ReturnA.Count != 0 && ReturnA[0] != "Error")
                {
                    SessionAppF = "q";
                    // The server's conversation id is ReturnA[1]; follow-ups send it back as
                    // ConversationId.
                    SessionConversationId = ReturnA[1];
                    CustomerEnterCallback(SessionConversationId, ReturnA);
                }
                else
                {
                    CustomerEnterTimeout1();
                    await DisplayAlert("", MessageFail, "OK");
                }
            }
            else
            {
                // Follow-ups carry no ImageFile.
                List<string> ReturnA = await RestService0.Get("AppServiceCustomerEnterNext_A", "CustomerId=" + App.UserId + "&CustomerName=" + Uri.EscapeDataString(App.UserName) + "&ConversationId=" + SessionConversationId + "&Comment=" + WebUtility.UrlEncode(Comment) + "&Cookie=" + Helpers.Settings.Cookie + "&Key=" + CustomerEnterKey + "&FcmToken=" + CrossFirebasePushNotification.Current.Token);
                if (ReturnA != null && ReturnA.Count != 0 && ReturnA[0] != "Error")
                    CustomerEnterCallback(SessionConversationId, ReturnA);
                else
                    await DisplayAlert("", MessageFail, "OK");
            }
            return "";
        }


        /// <summary>
        /// Handles a Local send reply. A first item of "True" means it was accepted, and ReturnA[3]
        /// "n" adds a note that nobody is near (public) or at the place. Any other first item shows
        /// a failure note and restarts through CustomerStart.
        /// </summary>
        public async void LocalCustomerEnterCallback(List<string> ReturnA, bool BegF)
        {
            // A reply that arrives after the chat ended is ignored; its photo is released.
            if (CustomerStatusAction != "Active") { SendMediaEnd2(); return; }

            if (ReturnA[0] == "True")
            {
                if (LocationContactF == "l" && ReturnA[3] == "n")
                    MiscConversationTextNote(App.AppF1, SessionChatId, "Your message has been sent. Someone may reply soon but noone is near you right now. Please try a wider range. Lanberix Local is growing so come back soon! :)", null, null);
                if (LocationContactF == "p" && ReturnA[3] == "n")
                    MiscConversationTextNote(App.AppF1, SessionChatId, "Your message has been sent. Someone may reply soon but noone is there right now.", null, null);
                if (App.AppF == "q")
                {
                    // In QA mode MessageAnswer appears on every tenth reply, starting with the
                    // third (counts 2, 12, 22…). At count 12, 12 % 10 == 2 shows it, and the count
                    // then becomes 13.
                    if (MessageAnswerI % 10 == 2)
                        MiscConversationTextNote(App.AppF1, "", MessageAnswer, null, null);
                    MessageAnswerI++;
                }
            }
            else
            {
                MiscConversationTextNote(App.AppF1, SessionChatId, "Unable to start chat.", null, null);
                CustomerStart(App.AppF, App.AppF, false, "n");
            }

            // The attachment is released on every path.
            SendMediaEnd2();
        }


        /// <summary>
        /// Handles a QA reply, which must hold at least nine items, since ReturnA[8] is read first.
        /// </summary>
        public void CustomerEnterCallback(string ChatId, List<string> ReturnA)
        {
            // A reply with an older key belongs to an earlier send that a newer one replaced, so
            // it is dropped.
            if (ReturnA[8] != CustomerEnterKey)
            {
                SendMediaEnd2();
                return;
            }

            if (CustomerStatusAction != "Active")
            {
                SendMediaEnd2();
                return;
            }

            // Photo questions get no automatic answer; this note takes the place of any reply
            // handling.
            if (SendFile != null && SendFile != "")
            {
                MiscConversationTextNote(App.AppF1, "", "An image cannot be auto-answered. You will be notified when your question is answered.", null, null);
                SendMediaEnd2();
                return;
            };

            switch (ReturnA[0])
            {
                // "True" carries the answer in ReturnA[2]. "[h]" markers become "-" before
                // display, the turn passes to "c", and a live-expert offer is added.
                case "True":
                    ReturnA[2] = ReturnA[2].Replace("[h]", "-");
                    AppLib.HapticHeavy();
                    CustomerConversationSet(ChatId, ReturnA[2], "");
                    MiscConversationTextNote(App.AppF1, "", "Not a good answer?", "CustomerRate", "Click here for a live expert.");
                    StatusTurn = "c";
                    CustomerFormatSet("c");
                    break;
                // "Close", "Login" and "Error" all end the wait through CustomerEnterTimeout.
                case "Close":
                case "Login":
                    CustomerEnterTimeout();
                    break;
                case "Error":
                    CustomerEnterTimeout();
                    break;
                default:
                    // Any other status means there is no final answer yet. A non-empty ReturnA[5]
                    // adds the expert note, and a 100000 ms (100 s) timer starts whose elapse
                    // reaches CustomerEnterTimer.
                    ReturnA[2] = ReturnA[2].Replace("[h]", "-");
                    if (ReturnA[5] != "")
                        MiscConversationTextNote(App.AppF1, "", "I need help from an expert. Please wait for a second.", null, null);
                    StatusTurn = "u";
                    Lib.Lib.TimerStart(CustomerEnterTimer, 100000);
                    break;
            }
            SendMediaEnd2();
        }


        /// <summary>
        /// A System.Timers elapse may run off the main thread. The timer is stopped first so this
        /// fires once, and CustomerEnterTimeout is then moved to the main thread because it changes
        /// the page.
        /// </summary>
        public void CustomerEnterTimer(object sender, ElapsedEventArgs e)
        {
            Lib.Lib.TimerStop();
            Device.BeginInvokeOnMainThread(() =>
            {
                CustomerEnterTimeout();
            });
        }


        /// Customer Wait Receiver
        public async System.Threading.Tasks.Task LocalCustomerWait(string ChatId, string ReceivedOpened)
        {
            // Fetches a Local chat's messages only when that chat is the active session chat or
            // was opened from a notification ("o"). A null or empty ChatId, or any other chat,
            // does nothing.
            bool AppActionF = false;
            RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

            if (ChatId != null && ChatId != "")
            {
                if ((CustomerStatusAction == "Active" && SessionChatId != null && SessionChatId != "" && ChatId == SessionChatId)) AppActionF = true;
                if (ReceivedOpened == "o")
                {
                    AppActionF = true;
                    AppLib.PushWait(WaitImage, "m");
                    // Opening a different app mode or chat clears the list before the fetch fills
                    // it.
                    if (App.AppF != SessionAppF || ChatId != SessionChatId) ChatListClear();
                    CustomerStatusAction = "Active";
                    SessionAppF = "l"; SessionChatId = ChatId;
                    CustomerFormatSet("u");
                    IntroSet(false);
                };

                if (AppActionF)
                {
                    List<string> ReturnA = await RestService0.Get("AppServiceLocalCustomerWait_B", "ChatId=" + ChatId + "&UserId=" + App.UserId + "&FcmToken=" + CrossFirebasePushNotification.Current.Token);
                    await LocalCustomerWaitCallback(ChatId, ReturnA, ReceivedOpened);
                    // Pops the wait indicator that the "o" path pushed once the callback finishes;
                    // it runs after every fetch, pushed or not.
                    AppLib.PopWaitAll();
                }
            }
        }
    }
}
