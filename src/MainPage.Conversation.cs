/*
 * Runs MainPage's conversation screen in two modes, question sessions (AppF1 "q") and local chats
 * ("l"). CustomerWait polls the server for the current session and passes both replies to
 * CustomerWaitCallback, which updates the turn, rebuilds the message list through
 * CustomerConversationSet and LocalChatListGet, and posts system notes. CustomerStart resets all
 * session state and tells the server the session ended. Messages are appended to the working
 * collection ChatList1, which is then copied into a new ChatList bound to ChatListView. The fields
 * CustomerStatusAction, StatusTurn, SessionAppF and SessionConversationId are shared by every
 * method here. Video calls go through LiveThread1, which looks up users, filters them with
 * GuestLocal and hands the result to the video chat app by clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Contacts;
using Plugin.Contacts.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.FirebasePushNotification;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Plugin.InAppBilling;

using Lib;


namespace Local
{
  public partial class MainPage : ContentPage
  {
    /// <summary>
    /// ReceivedOpened "o" switches the page to this conversation, clearing the list when the app
    /// mode or conversation changed, and then always fetches. Any other value fetches only when the
    /// active session already is this conversation.
    /// </summary>
    public async Task CustomerWait(string AppF1, string ConversationId, string ReceivedOpened, string Function)
    {
      bool MethodF = false;

      Lib.Lib.TimerStop();

      RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

      if (CustomerStatusAction == "Active" && SessionConversationId != null && SessionConversationId != "" && ConversationId == SessionConversationId)
        MethodF = true;

      if (ReceivedOpened == "o")
      {
        MethodF = true;

        if (App.AppF != SessionAppF || ConversationId != SessionConversationId)
          ChatListClear();

        CustomerStatusAction = "Active";
        CustomerFormatSet(StatusTurn);

        SessionAppF = "q";
        SessionConversationId = ConversationId;

        IntroSet(false);
      }

      if (MethodF)
      {
        List<string> Result0;
        // The two requests run one after the other and both use SessionConversationId; the
        // callback ignores the update if either reply is empty or "Error".
        Result0 = await RestService0.Get("AppServiceCustomerWait_A", "ConversationId=" + SessionConversationId);

        List<string> Result1;
        Result1 = await RestService0.Get("AppServiceLocalCustomerWaitQa", "ChatId=" + SessionConversationId + "&UserId=" + App.UserId + "&FcmToken=" + CrossFirebasePushNotification.Current.Token);

        // CustomerWaitCallback is async void, so this task completes before the list has been
        // rebuilt.
        CustomerWaitCallback(SessionConversationId, Result0, Result1, ReceivedOpened, Function);
      }
    }

    /// <summary>
    /// ReturnA[0] is the status, [2] the chat text and [3] goes to ContactSet. Replies that arrive
    /// after the session left Active are dropped. Always returns null.
    /// </summary>
    public async Task<string> LocalCustomerWaitCallback(string ChatId, List<string> ReturnA, string ReceivedOpened)
    {
      if (ReturnA == null || ReturnA.Count == 0 || ReturnA[0] == "Error")
        return null;

      if (CustomerStatusAction != "Active")
        return null;

      if (ReturnA[0] == "True")
      {
        if (ReceivedOpened == "r")
          AppLib.HapticHeavy();

        ContactSet("l", "", "", "", 0, 0, 0, ReturnA[3]);

        await CustomerConversationSet(ChatId, "", ReturnA[2]);

        // The video-chat marker text that LiveThread1 posts triggers the install check; any other
        // text gets the live invitation note.
        if (ReturnA[2].IndexOf("I started a video chat in Windowpane") != -1)
          NoteGet(ChatId);
        else
          NoteLive(ChatId);
      }

      return null;
    }

    /// <summary>
    /// MessageGetF limits this to once per session until CustomerStart clears it. MiscChkApp is
    /// given the app's URL scheme on iOS and its package id elsewhere; when the app is missing, a
    /// store-link note is posted.
    /// </summary>
    private void NoteGet(string ChatId)
    {
      string AppMethod = "";

      if (!MessageGetF)
      {
        MessageGetF = true;

        if (Device.RuntimePlatform == "iOS")
          AppMethod = "windowpane://";
        else
          AppMethod = "com.windowpane.android";

        if (!DependencyService.Get<Interface0>().MiscChkApp(AppMethod))
        {
          if (Device.RuntimePlatform == "iOS")
            MiscConversationTextNote(App.AppF1, ChatId, "Get Windowpane at the App Store", App.UrlLiveApple, "Go to The App Store");
          else
            MiscConversationTextNote(App.AppF1, ChatId, "Get Windowpane at the Google Play Store", App.UrlLiveGoogle, "Go to The Google Play Store");
        }
      }
    }

    /// <summary>
    /// Posts the GoLive note once per chat id; CustomerStart resets MessageLiveChatId so the next
    /// session shows it again.
    /// </summary>
    private void NoteLive(string ChatId)
    {
      if (ChatId != MessageLiveChatId)
      {
        MessageLiveChatId = ChatId;
        MiscConversationTextNote(App.AppF1, ChatId, "", "GoLive", MessageLive);
      }
    }

    /// <summary>
    /// ReturnA comes from the question service ([0] status, [2] text, [3] turn, [4] end marker);
    /// ReturnA1 holds the local thread ([2] and [4] text). Checking CustomerStatusAction drops
    /// replies that arrive after CustomerStart made the session Inactive.
    /// </summary>
    public async void CustomerWaitCallback(string ChatId, List<string> ReturnA, List<string> ReturnA1, string ReceivedOpened, string Function)
    {
      if (ReturnA == null || ReturnA.Count == 0 || ReturnA[0] == "Error")
        return;

      if (ReturnA1 == null || ReturnA1.Count == 0 || ReturnA1[0] == "Error")
        return;

      if (CustomerStatusAction != "Active")
        return;

      if (ReturnA[0] == "True")
      {
        if (ReceivedOpened == "r")
          AppLib.HapticHeavy();

        if (App.AppF1 == "q")
        {
          // Question mode takes the turn from the server and redraws only when it changed; other
          // modes force "c".
          if (StatusTurn != ReturnA[3])
          {
            StatusTurn = ReturnA[3];
            CustomerFormatSet(StatusTurn);
          }
        }
        else
        {
          StatusTurn = "c";
          CustomerFormatSet(StatusTurn);
        }

        await CustomerConversationSet(ChatId, ReturnA[2], ReturnA1[2] + ReturnA1[4]);

        if (Function == "QaUserAccept")
          MiscConversationTextNote(App.AppF1, "", "An expert has accepted your question. Please wait for the expert to respond.", null, null);

        // Local replies with new text post the question note when the counter is 2, 12, 22 and so
        // on.
        if (App.AppF1 == "l" && ReturnA1[4] != "")
        {
          if ((MessageQuestionI % 10) == 2)
            MiscConversationTextNote(App.AppF1, "", MessageQuestion, null, null);

          MessageQuestionI++;
        }

        // The rating note needs one of the SettingsA thresholds ([31,3] above 10, [24,3] or [28,3]
        // above 3) and a counter value of 4 mod 20. Both blocks advance the same counter, so one
        // reply can move it by two.
        if (Lib.Lib.ConvertIntString((string)App.SettingsA[31, 3]) > 10 || Lib.Lib.ConvertIntString((string)App.SettingsA[24, 3]) > 3 || Lib.Lib.ConvertIntString((string)App.SettingsA[28, 3]) > 3)
        {
          if ((MessageQuestionI % 20) == 4)
          {
            if (Device.RuntimePlatform == "iOS")
              MiscConversationTextNote(App.AppF1, "", MessageRate, App.UrlApple, "Go to The App Store");
            else
              MiscConversationTextNote(App.AppF1, "", MessageRate, App.UrlGoogle, "Go to The Google Play Store");
          }

          MessageQuestionI++;
        }

        // An end marker resets with the same mode as both old and new and without clearing the
        // list; "n" keeps the local-end request from being sent.
        if (ReturnA[4] == "End" || ReturnA[4] == "EndU")
          CustomerStart(App.AppF, App.AppF, false, "n");

        if (ReturnA1[4].IndexOf("I started a video chat in Windowpane") != -1)
          NoteGet(ChatId);
        else
          NoteLive(ChatId);
      }
    }

    /// <summary>
    /// The hold-on note is posted locally before the request; LocalChatListGet skips the same text
    /// when the server sends it back. The rating sent is -1.
    /// </summary>
    public async void CustomerRate()
    {
      CustomerFormatSet(StatusTurn);

      RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

      MiscConversationTextNote(App.AppF1, "", "Please hold on while I contact an expert.", "", "");

      List<string> Result0 = await RestService0.Get("AppServiceCustomerRate", "ConversationId=" + SessionConversationId + "&DnleRating=-1&CustomerId=" + App.UserId + "&SourceType=a" + "&Cookie=" + Helpers.Settings.Cookie);

      CustomerRateCallback(SessionConversationId, Result0);
    }

    /// <summary>
    /// "Inactive" means the user left while waiting, so the reply is ignored. Otherwise the session
    /// becomes Active with the user's turn "u"; a first value other than "m" adds the not-available
    /// note with a link to the Q&amp;A tab.
    /// </summary>
    public void CustomerRateCallback(string ChatId, List<string> ReturnA)
    {
      if (CustomerStatusAction == "Inactive")
        return;

      if (ReturnA == null || ReturnA.Count == 0 || ReturnA[0] == "Error")
        return;

      CustomerStatusAction = "Active";
      StatusTurn = "u";
      CustomerFormatSet("u");

      if (ReturnA[0] != "m")
        MiscConversationTextNote(App.AppF1, "", "An expert is not available now. You will be notified when your question is answered.", "NotePageTabQa", "Search for an answer.");

      CustomerEnter1("", false);
    }

    /// <summary>
    /// The previous status is saved because it is set to Inactive below, and the end request
    /// depends on whether the old session was active. A question session ends through
    /// AppServiceCustomerEnd; other modes call AppServiceLocalCustomerEnd only when NewLeave is "l"
    /// and a SessionChatId exists.
    /// </summary>
    public async void CustomerStart(string AppOld, string AppNew, bool ConversationClear, string NewLeave)
    {
      string SaveCustomerStatusAction = CustomerStatusAction;

      Lib.Lib.TimerStop();

      App.AppF1 = "q";
      App.BackF = "0";
      BackSet();

      // Failures while hiding the labels are ignored so the reset continues.
      try
      {
        StartLabel.IsVisible = false;
        LeaveLabel.IsVisible = false;
      }
      catch (Exception)
      {
      }

      CustomerStatusAction = "Inactive";
      StatusTurn = "c";

      MessageGetF = false;
      MessageLiveChatId = "";

      ContactSet("l", "", "", "", 0, 0, 0, "");

      SendMediaEnd();

      if (ConversationClear)
        ChatListClear();

      CustomerFormatSet("c");

      if (AppOld == "q")
      {
        if (SaveCustomerStatusAction == "Active" && SessionConversationId != null && SessionConversationId != "")
        {
          RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);
          await RestService0.Get("AppServiceCustomerEnd", "ConversationId=" + SessionConversationId);
        }
      }
      else
      {
        if (NewLeave == "l" && SaveCustomerStatusAction == "Active" && SessionChatId != null && SessionChatId != "")
        {
          RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);
          await RestService0.Get("AppServiceLocalCustomerEnd", "ChatId=" + SessionChatId + "&UserId=" + App.UserId + "&UserName=" + Uri.EscapeDataString(App.UserName));
        }
      }

      // Entering local mode turns notification alerts back on.
      if (AppNew == "l")
        DependencyService.Get<Interface0>().NotificationAlert("1");

      // Cleared only after the awaited end request, which still needs the old id.
      SessionAppF = "";
      SessionConversationId = "";
    }

    /// <summary>
    /// Posts the note first, awaits the timeout request, then marks the session inactive.
    /// </summary>
    public async void CustomerEnterTimeout()
    {
      RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

      MiscConversationTextNote(App.AppF1, "", "An expert is not available now. You will be notified when your question is answered.", "NotePageTabQa", "Search for an answer.");

      await RestService0.Get("AppServiceCustomerTimeout", "ConversationId=" + SessionConversationId);
      CustomerEnterTimeout1();
    }

    public void CustomerEnterTimeout1()
    {
      CustomerStatusAction = "Inactive";
      CustomerFormatSet("c");
      StatusTurn = "c";
    }

    /// <summary>
    /// Turn only reaches SendButtonStatus; the labels, title and alerts follow
    /// CustomerStatusAction, so callers set the status before calling (as CustomerRateCallback
    /// does). In local mode, alerts are off ("0") while a session is active and on ("1") otherwise.
    /// </summary>
    public void CustomerFormatSet(string Turn)
    {
      SendButtonStatus(Turn);

      BackSet();

      if (CustomerStatusAction == "Active")
      {
        StartLabel.IsVisible = true;
        if (App.AppF == "l")
        {
          TitleSet("t", true);

          LeaveLabel.IsVisible = true;
        }
        else
        {
          TitleSet("o", true);

          LeaveLabel.IsVisible = true;
        }
      }
      else
      {
        StartLabel.IsVisible = false;
        LeaveLabel.IsVisible = false;

        if (App.AppF == "l")
        {
          if (LocationContactF == "l")
            TitleSet("r", true);
          else
            TitleSet("t", true);
        }
      }

      if (App.AppF == "l")
      {
        if (CustomerStatusAction == "Active")
          DependencyService.Get<Interface0>().NotificationAlert("0");
        else
          DependencyService.Get<Interface0>().NotificationAlert("1");
      }
    }

    /// <summary>
    /// Adds to ChatList1, then binds a fresh ChatList copy on the main thread and scrolls to the
    /// end, instead of adding to the bound collection.
    /// </summary>
    public void MiscConversationText(string AppF1, string InOut, string ChatId, string UserId, string User, string UserPhoto, string MessageId, string Text, DateTime UpdateDate, string Location, string Note, string Link, string LinkText, bool NoteF, string ImageFile, byte[] ImageByte)
    {
      ChatListAdd(AppF1, InOut, ChatId, UserId, User, UserPhoto, MessageId, Text, UpdateDate, Location, "", 0, 0, Note, Link, LinkText, NoteF, ImageFile, ImageByte, false, 0, 0, "");
      ChatList = new ObservableCollection<Message>(ChatList1);
      Device.BeginInvokeOnMainThread(() => { ChatListView.ItemsSource = ChatList; });
      ChatListScrollBottom();
    }

    public void MiscConversationTextCustomer(string AppF1, string ChatId, string MessageId, string Text, string Note, string ImageFile, byte[] ImageByte)
    {
      MiscConversationText(AppF1, "o", ChatId, App.UserId, App.UserName, (string)App.SettingsA[19, 3], MessageId, Text, DateTime.Now.ToUniversalTime(), null, Note, null, null, false, ImageFile, ImageByte);
    }

    /// <summary>
    /// Notes show as incoming messages under MiscNoteParseTag with NoteF set. Link is either a URL
    /// or an action keyword such as "GoLive" or "NotePageTabQa".
    /// </summary>
    public void MiscConversationTextNote(string AppF1, string ChatId, string Text, string Link, string LinkText)
    {
      MiscConversationText(AppF1, "i", ChatId, "", MiscNoteParseTag, "", "", Text, DateTime.Now.ToUniversalTime(), null, null, Link, LinkText, true, null, null);
    }

    /// <summary>
    /// Scans the bound ChatList from the newest message back and renames only the first match.
    /// </summary>
    public void MiscConversationChangeTag(string ParseTagOld, string ParseTagNew)
    {
      for (int i = ChatList.Count - 1; i >= 0; i-- )
      {
        if (ChatList[i].UserName == ParseTagOld)
        {
          ChatList[i].UserName = ParseTagNew;
          break;
        }
      }
    }

    /// <summary>
    /// The question and local texts are concatenated into one row stream. Always returns null.
    /// </summary>
    public async Task<string> CustomerConversationSet(string ChatId, string ChatQa, string ChatLocal)
    {
      await LocalChatListGet(ChatId, ChatQa + ChatLocal);
      ChatListScrollBottom();

      return (null);
    }

    /// <summary>
    /// False for empty text or either placeholder message.
    /// </summary>
    public bool CustomerEnterValid()
    {
      if (SendEntryText == MessageDefaultLocal || SendEntryText == MessageDefaultQA || SendEntryText == "")
        return false;

      return true;
    }

    /// <summary>
    /// Retries location once after 5 seconds and alerts if it still fails, but always returns true,
    /// so sending goes ahead without location.
    /// </summary>
    public async Task<bool> CustomerEnterPermission()
    {
      if (!App.Location0.Beg())
      {
        await Task.Delay(5000);
        if (!App.Location0.Beg())
          await DisplayAlert("", MessageLocation, "OK");
      }

      return true;
    }

    /// <summary>
    /// Appends only new rows. It counts the rows already shown, excluding the "m" spacer and local
    /// notes, and skips that many server rows: with 5 shown and 7 sent, rows 6 and 7 are added.
    /// When the server sends fewer rows than are shown, the list is rebuilt from scratch. Any
    /// exception, such as a row with fewer than 14 columns, skips the rest, including the rebind.
    /// </summary>
    public async Task<string> LocalChatListGet(string ChatId, string Chat)
    {
      try
      {
        double Latitude = 0;
        double Longitude = 0;

        int LastRow;
        string ViewcellF = "i";
        string LocationF = "";

        ItemAppearingDir = 0;

        // Event "m" reuses a fix up to 30 seconds old; a null position gives every row "n" with no
        // distance.
        Position Position0 = await App.Location0.PositionSet("m");

        LastRow = Lib.Lib.StrCount(Chat, "[r]");
        int Count = 0;

        if (ChatList1 != null)
        {
          foreach (var Item0 in ChatList1)
          {
            if (Item0.UserName == "Note" && Item0.NoteF)
              continue;

            if (Item0.ViewcellF != "m")
              Count++;
          }
        }

        if (LastRow < Count)
        {
          ChatListClear1();
          Count = 0;
        }

        string[] Rows = Chat.Split(new[] { "[r]" }, StringSplitOptions.None);
        int RowI = 0;
        foreach (string Row in Rows)
        {
          RowI++;
          if (Row.Length == 0)
            continue;

          if (RowI <= Count)
            continue;

          // Columns: 0 name, 1 user id, 2 photo, 3 message id, 4 date, 5 and 6 coordinates, 7
          // note, 8 image file, 9 text, 10 and 11 heart and view counts, 12 link (also used as the
          // link text), 13 flag. An empty column 10 marks a question row "q".
          string[] Cols = Row.Split(new[] { "[c]" }, StringSplitOptions.None);

          // This note is already shown locally by CustomerRate.
          if (Cols[0] == "Note" && Cols[9] == "Please hold on while I contact an expert.")
            continue;

          String Location0 = "";

          if (Position0 != null && Position0.Latitude != 0 && Position0.Longitude != 0)
          {
            if (Cols[5] == null || Cols[5] == "" || Cols[5] == "0" || Cols[6] == null || Cols[6] == "" || Cols[6] == "0")
            {
              LocationF = "n";
              Location0 = "";
            }
            else
            {
              Latitude = Lib.Lib.ConvertDoubleString(Cols[5]);
              Longitude = Lib.Lib.ConvertDoubleString(Cols[6]);

              // "p" marks a found place name, giving e.g. "Park, 300 feet away"; "l" marks a bare
              // distance.
              string PlaceName = await App.PlacePage0.PlaceGet(Latitude, Longitude);

              if (PlaceName != "")
              {
                LocationF = "p";
                Location0 = PlaceName + ", ";
              }
              else
              {
                LocationF = "l";
              }

              Location0 += Location.DistanceString(Location.DistanceGet(Position0.Latitude, Position0.Longitude, Latitude, Longitude), "a");
            }
          }
          else
          {
            LocationF = "n";
            Location0 = "";
          }

          // Own messages are recognised by user name and drawn as outgoing.
          if (Cols[0] == App.UserName)
            ViewcellF = "o";
          else
            ViewcellF = "i";

          ChatListAdd((Cols[10] == "") ? "q" : "l", ViewcellF, ChatId, Cols[1], Cols[0], Cols[2], Cols[3], Cols[9], Lib.Lib.ConvertDateTimeString(Cols[4]), Location0, LocationF, Latitude, Longitude, Cols[7], Cols[12], Cols[12], false, Cols[8], null, Like.Get(Cols[3]), Lib.Lib.ConvertIntString(Cols[10]), Lib.Lib.ConvertIntString(Cols[11]), Cols[13]);
        }

        BlockRemove1();
        ChatList = new ObservableCollection<Message>(ChatList1);
        ChatListView.ItemsSource = ChatList;
      }
      catch (Exception)
      {
      }

      return null;
    }

    /// <summary>
    /// Scrolls to the last item without animation, on the main thread; an empty list is left alone.
    /// </summary>
    public void ChatListScrollBottom()
    {
      Message Target;

      ItemAppearingF = "t";
      if (ChatList.Count > 0)
      {
        Target = ChatList[ChatList.Count - 1];

        try
        {
          Device.BeginInvokeOnMainThread(() => { ChatListView.ScrollTo(Target, ScrollToPosition.End, false); });
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// The new bound list is empty, without even the spacer, which ChatListAdd restores with the
    /// next message.
    /// </summary>
    public void ChatListClear()
    {
      ChatListClear1();
      ChatList = new ObservableCollection<Message>(ChatList1);
      Device.BeginInvokeOnMainThread(() => { ChatListView.ItemsSource = ChatList; });
    }

    public void ChatListClear1()
    {
      ChatList1 = new ObservableCollection<Message>();
    }

    /// <summary>
    /// Returns without adding anything when text, link, image file and image bytes are all empty.
    /// The first item added is a spacer "m" whose margin is the title height, and Index is the
    /// count before the add, so the spacer is 0 and the first message 1.
    /// </summary>
    public void ChatListAdd(string AppF1, string InOut, string ChatId, string UserId, string UserName, string UserPhoto, string MessageId, string Text, DateTime UpdateDate, string Location, string LocationF, double Latitude, double Longitude, string Note, string Link, string LinkText, bool NoteF, string ImageFile, byte[] ImageByte, bool HeartF, int HeartCount, int ViewCount, string Flag)
    {
      string UserInitial = "";
      string Location0;

      DateTime OldDate = DateTime.Now - new TimeSpan(0, 0, 0, 15);

      string[] UserImageA = new string[2];

      if (UserName == null || UserName == "")
        UserName = "User";

      if (Text == null || Text == "")
        if (Link == null || Link == "")
          if (ImageFile == null || ImageFile == "")
            if (ImageByte == null)
              return;

      UpdateDate = Lib.Lib.DateTimeLocalUtc(UpdateDate);

      UserImageA = ChatListGetAddImage(UserName);

      // UserName cannot be empty here because of the "User" default above.
      UserInitial = UserName.Substring(0, 1).ToUpper();

      if (Location != null && Location != "")
        Location0 = Location;
      else
        Location0 = "";

      // Messages older than 15 seconds get their date appended, e.g. "Park, 300 feet away, "
      // followed by StrDateTime.Get's text; with no location, only the date. DateTime.MinValue is
      // never shown.
      if (UpdateDate != DateTime.MinValue && UpdateDate < OldDate)
        Location0 = Location0 + ((Location0 != "") ? ", " : "") + StrDateTime.Get(UpdateDate);

      // For a recent upload, blocks the calling thread, polling once a second for up to 15
      // seconds, until the file exists.
      if (ImageFile != null && ImageFile != "" && ImageByte == null && UpdateDate > OldDate)
      {
        var ImageFile0 = Constants.UrlAwsFile + "/" + ImageFile;
        for (int i = 0; i < 15; i++)
        {
          if (Lib.Lib.HttpExist(ImageFile0))
            break;
          Thread.Sleep(1000);
        }
      }

      ItemAppearingF = "t";

      if (ChatList1.Count == 0)
        ChatList1.Add(new Message { ViewcellF = "m", Margin = App.HeightTitleLanberix + App.HeightTitleTitle });

      ChatList1.Add(new Message { AppF1 = AppF1, InOut = InOut, ChatId = ChatId, UserId = UserId, UserName = UserName, UserInitial = UserInitial, UserPhoto = UserPhoto, MessageId = MessageId, Text = Text, UpdateDate = UpdateDate, Location = Location0, LocationF = LocationF, Latitude = Latitude, Longitude = Longitude, Note = Note, Link = (Link == null) ? "" : Link, LinkText = (LinkText == null) ? "" : LinkText, NoteF = NoteF, UserImage = UserImageA[0], UserTextcolor = UserImageA[1], ImageFile = ImageFile, ImageByte = ImageByte, HeartF = HeartF, HeartCount = HeartCount, ViewCount = ViewCount, Flag = Flag, Index = ChatList1.Count });
    }

    /// <summary>
    /// Reuses the avatar and text color of an earlier message by the same user, so every sender
    /// keeps one look; notes and the app name share one. With no earlier match,
    /// PageLib.ListAddImage1 supplies a new pair.
    /// </summary>
    public string[] ChatListGetAddImage(string User)
    {
      string User1;
      string[] UserImage = new string[2];

      if (User == "Note")
        User = "Lanberix";

      if (ChatList1 != null)
      {
        foreach (Message Item0 in ChatList1)
        {
          if (Item0.UserName == "Note")
            User1 = "Lanberix";
          else
            User1 = Item0.UserName;

          if (User1 == User)
          {
            UserImage[0] = Item0.UserImage;
            UserImage[1] = Item0.UserTextcolor;

            return UserImage;
          }
        }
      }

      UserImage = PageLib.ListAddImage1();
      return UserImage;
    }

    public bool LiveChk()
    {
      string AppMethod;

      if (Device.RuntimePlatform == "iOS")
        AppMethod = "windowpane://";
      else
        AppMethod = "com.windowpane.android";

      return DependencyService.Get<Interface0>().MiscChkApp(AppMethod);
    }

    public async void LiveInstall()
    {
      if (Device.RuntimePlatform == "iOS")
      {
        await DisplayAlert("", "Windowpane is not installed. You will be redirected to the App Store.", "OK");
        AppLib.OpenUri(App.UrlLiveApple);
      }
      else
      {
        await DisplayAlert("", "Windowpane is not installed. You will be redirected to the Google Play Store.", "OK");
        AppLib.OpenUri(App.UrlLiveGoogle);
      }
    }

    /// <summary>
    /// Wraps the single id as a quoted literal for the IN list in LiveThread1.
    /// </summary>
    public async void LiveUser(string ChatId, string UserId)
    {
      await LiveThread1(ChatId, "'" + (UserId ?? "").Replace("'", "''") + "'");
    }

    /// <summary>
    /// Collects quoted ids from every message, newest first; repeats are allowed because the query
    /// selects distinct rows.
    /// </summary>
    public async void LiveThread(string ChatId)
    {
      string UserA = "";
      for (int i = ChatList.Count - 1;i >= 0; i--)
        if (!string.IsNullOrEmpty(ChatList[i].UserId))
          UserA += "'" + ChatList[i].UserId.Replace("'", "''") + "',";

      await LiveThread1(ChatId, Lib.Lib.StrSht(UserA));      
    }

    /// <summary>
    /// Offers the install prompt when the video chat app is missing. Otherwise it queries the
    /// users, lets GuestLocal filter them, copies the accepted list to the clipboard tagged
    /// "[local]" and opens the app by URL scheme. Exceptions are swallowed.
    /// </summary>
    public async Task LiveThread1(string ChatId, string ContactUserId)
    {
      string[] User = new string[2];
      RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);

      if (!LiveChk())
      {
        LiveInstall();
        return;
      }

      if (String.IsNullOrEmpty(ContactUserId))
      {
        await DisplayAlert("", "Noone is available to chat", "OK");
        return;
      }

      try
      {
        List<string> Result0;
        Result0 = await RestService0.Get("AppServiceGet_A", "Key=" + App.KeyMethod + "&Query=select distinct User_Id,User0,Phone,Email from Users where User_Id in (" + ContactUserId + ")" + "&Data=User_Id|string|User0|string|Phone|string|Email|string" + "&F=");

        if (Result0 != null && Result0.Count != 0 && Result0[0] == "True")
        {
          if (String.IsNullOrEmpty(Result0[1]))
          {
            await DisplayAlert("", "Noone is available to chat", "OK");
            return;
          }

          User = await LocalLib.GuestLocal(Result0[1]);

          if (!String.IsNullOrEmpty(ChatId))
          {
            // In local mode, posts the marker text that both wait callbacks test for when any
            // contact was accepted or invited.
            if (App.AppF1 == "l" && (User[1] == "i" || !String.IsNullOrEmpty(User[0])))
              await LocalCustomerEnter1(ChatId, Lib.MyMiscCrypto.CreateKey1(8), "I started a video chat in Windowpane", "", false);
          }

          if (String.IsNullOrEmpty(User[0]))
          {
            await DisplayAlert("", "Noone is available to chat", "OK");
            return;
          }

          await AppLib.ClipboardSet(User[0], "[local]");
          AppLib.OpenUri("windowpane://");
        }
      }
      catch
      {
      }
    }
  }
}
