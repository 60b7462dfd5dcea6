/*
 * Gathers static helpers for the local chat features and a Location class that tracks the device
 * position. LocalLib acts on options picked from a message menu (share, copy, contacts, report),
 * sends soft-delete, delete and heart requests to the REST service, and opens the platform email
 * and SMS composers. Location starts lazily in Beg, which checks the platform permission,
 * configures the geolocator and starts listening. PositionSet then reuses, refreshes and reports
 * the position to the server, throttled by the time and distance kept in its fields. Coordinates,
 * CoordinatesDistanceExtensions and UnitOfLength supply the great-circle distance that decides
 * whether a move is worth reporting.
 */
using System;
using System.Collections.Generic;
using RestService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Local.Helpers;
using System.Net;
using System.Collections.ObjectModel;
using Plugin.FirebasePushNotification;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using System.Threading.Tasks;

namespace Local
{
    #region LocalLib

    public static class LocalLib
    {
        /// <summary>
        /// Sole recipient of the email composed for the Report action in DisplayActionSheet1.
        /// </summary>
        public static string EmailReport = "report@support.example";

        /// <summary>
        /// Base share link; DisplayActionSheet1 appends a ConversationId query to it when a chat id
        /// is given.
        /// </summary>
        public static string UriShare = "https://share.example";
		/// <summary>
		/// Each action label has its own independent if, so at most one branch runs, and unknown
		/// labels fall through to true. Only a failed Report email returns false; Cancel, an empty
		/// action and every other action return true.
		/// </summary>
		public static async Task<bool> DisplayActionSheet1(string Action, string UserId, string UserName, string UserPhoto, string ChatId, string MessageId, string Text)
		{

			// Example: ChatId "42" gives UriShare + "?ConversationId=42"; a null or empty ChatId
			// leaves the bare share link.
			string Uri1 = UriShare + (string.IsNullOrEmpty(ChatId) ? "" : "?ConversationId=" + ChatId);

			if (string.IsNullOrEmpty(Action) || Action == "Cancel")
				return true;

			if (Action == "Message")
				Menu.GoMessage(UserId, UserName);

            if (Action == "Share")
                await Share.RequestAsync(new ShareTextRequest { Uri = Uri1 });

            if (Action == "Copy Link")
                await Clipboard.SetTextAsync(Uri1);

            if (Action == "Copy Text")
                await Clipboard.SetTextAsync(Text);

            // Skipped when there is no user id. UserName is passed in both the second and fourth
            // positions of ListAddContact.
            if (Action == "Add to Contacts" && UserId != null && UserId != "")
				await App.PlacePage0.ListAddContact("u", UserName, UserId, UserName, UserPhoto, "", "", "", "", "", "");

			if (Action == "Remove from Contacts")
			{
				// ContactGet first reloads the contact list from settings when it is empty, so
				// removal also works before the contact page has filled the list; with no match
				// the list is left untouched.
				Contact K = ContactGet(UserId);

				if (K != null)
					App.PlacePage0.ListDeleteContact(K);

			}

			if (Action == "Report")
			{
				// The reported user's id and name follow blank lines left for the description. A
				// false from SendEmail (email unsupported or the composer failed) becomes this
				// method's result.
				if (!await LocalLib.SendEmail("Lanberix Report", "Please describe the problem in detail:\n\n\n" + UserId + "/" + UserName, new List<string> { EmailReport }))
					return false;
			}
	
			return true;
		}

		/// <summary>
		/// Flags the message and, when MessageIndex is 1, the whole chat. Single quotes are doubled
		/// so the ids sit inside quoted literals, e.g. O'Neil becomes 'O''Neil'. ChatDelete1 is
		/// async void, so neither request is awaited and both run concurrently after this method
		/// returns.
		/// </summary>
		public static void ChatDelete(string ChatId, string MessageId, int MessageIndex)
        {
            ChatDelete1("Chat_Message", "Message_Id='" + (MessageId ?? "").Replace("'", "''") + "'");

			if (MessageIndex == 1)
                ChatDelete1("Chat", "Chat_Id='" + (ChatId ?? "").Replace("'", "''") + "'");
		}

        /// <summary>
        /// Posts an AppServiceSet request whose Data pairs column Flag, typed string, with the
        /// value d for the rows that Query matches in Table. It is async void with an empty catch,
        /// so callers can neither await it nor learn that it failed.
        /// </summary>
        public static async void ChatDelete1(string Table, string Query)
        {
			try
			{
				var X = new RestService.RestService(Constants.UrlRest);

				// Table and Query go into the body as given, so the caller has to quote literal
				// values first, as ChatDelete does.
				await X.Post("AppServiceSet", "<Key>" + App.KeyMethod + "</Key><Table>" + Table + "</Table><Query>" + Query + "</Query><Data>Flag|string|d</Data>");
			}
			catch { }
		}

        /// <summary>
        /// Same request shape as ChatDelete1 but calls AppServiceDelete with no Data part; it is
        /// also fire-and-forget, and failures are swallowed.
        /// </summary>
        public static async void Delete(string Table, string Query)
        {
            try
            {
                var X = new RestService.RestService(Constants.UrlRest);

                await X.Post("AppServiceDelete", "<Key>" + App.KeyMethod + "</Key><Table>" + Table + "</Table><Query>" + Query + "</Query>");
            }
            catch { }
        }

        /// <summary>
        /// Returns true once Email.ComposeAsync completes without throwing, which does not show
        /// that the mail was sent. Returns false when the device lacks email support or on any
        /// other exception.
        /// </summary>
        public static async Task<bool> SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                });

                return true;
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                return false;
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                return false;
            }
        }

        /// <summary>
        /// Same pattern as SendEmail; TextList is the recipient list handed to SmsMessage together
        /// with the body.
        /// </summary>
        public static async Task<bool> SendSms(string Text, List<string> TextList)
        {

            try
            {
                await Sms.ComposeAsync(new SmsMessage(Text, TextList));

                return true;
            }
            catch (FeatureNotSupportedException ex)
            {
                // Sms is not supported on this device.
                return false;
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                return false;
            }
        }

        /// <summary>
        /// Forwards to the main page's LocalEnterBeg; any exception it throws is turned into false.
        /// </summary>
        public static async Task<bool> SendLocal(string Text, string ContactUserId, string ContactUser)
        {
            try
            {
                await App.MainPage0.LocalEnterBeg(Text, ContactUserId, ContactUser);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Linear search by exact UserId that returns the first match or null. The foreach below
        /// needs ContactList to be non-null, which the reload and ListClearContact branch is there
        /// to ensure when the list starts out null.
        /// </summary>
        public static Contact ContactGet(string UserId)
        {
            if (App.PlacePage0.ContactList == null || App.PlacePage0.ContactList.Count == 0)
            {
                // An empty setting means no saved list, so deserialization is skipped.
                if (Settings.ContactList != null && Settings.ContactList != "")
                    App.PlacePage0.ContactList = Lib.Lib.StrObjXml<ObservableCollection<Contact>>(Settings.ContactList);

                if (App.PlacePage0.ContactList == null)
                    App.PlacePage0.ListClearContact();
            }

            foreach (Contact K in App.PlacePage0.ContactList)
            {
                if (K.UserId == UserId)
                    return K;
            }

            return null;
        }

        /// <summary>
        /// The haptic fires before the network call, so the tap is felt at once. Returns the first
        /// value of the reply, or "Error" when the reply is empty or the request throws. Names and
        /// the comment are escaped; ids and the photo are sent as given.
        /// </summary>
        public async static Task<string> HeartAdd(string AppF, string ProfileId, string ProfileUserName, string ChatId, string UserId, string UserName, string UserPhoto, string Comment, string MessageId)
        {
            string Return = "Error";

            DependencyService.Get<Interface0>().Haptic("i", "h");

            try
            {
                var X = new RestService.RestService(Constants.UrlRest);
                // Comment uses WebUtility.UrlEncode, which turns spaces into '+', while the names
                // use Uri.EscapeDataString, which turns them into %20.
                List<string> Values = await X.Get("AppServiceLocalHeartAdd", "AppF=" + AppF + "&ProfileId=" + ProfileId + "&ProfileUserName=" + Uri.EscapeDataString(ProfileUserName) + "&ChatId=" + ChatId + "&UserId=" + UserId + "&UserName=" + Uri.EscapeDataString(UserName) + "&UserPhoto=" + UserPhoto + "&Comment=" + System.Net.WebUtility.UrlEncode(Comment) + "&MessageId=" + MessageId);

                if (Values != null && Values.Count != 0)
                    Return = Values[0];
            }
            catch { }

            return Return;
        }

        /// <summary>
        /// Same reply handling as HeartAdd. AmountTotal is formatted with the invariant culture, so
        /// 2.5 is always sent as "2.5" and never as "2,5" under a comma-decimal culture.
        /// </summary>
        public async static Task<string> HeartBuy(string UserId, string UserName, string ProductF, int Count, double AmountTotal)
        {
            string Return = "Error";

            AppLib.HapticLight();

            try
            {
                var X = new RestService.RestService(Constants.UrlRest);
                List<string> Values = await X.Get("AppServiceLocalHeartBuy", "Key=" + App.KeyMethod + "&UserId=" + UserId + "&UserName=" + Uri.EscapeDataString(UserName) + "&ProductF=" + ProductF + "&Count=" + Count.ToString() + "&AmountTotal=" + AmountTotal.ToString(System.Globalization.CultureInfo.InvariantCulture));

                if (Values != null && Values.Count != 0)
                    Return = Values[0];
            }
            catch { }

            return Return;
        }

		/// <summary>
		/// Only sets Settings.HeartBegF and returns false; nothing is awaited.
		/// </summary>
		public static async Task<bool> HeartBeg()
		{
            bool Return = false;

            Settings.HeartBegF = true;


            return Return;
		}

        public static async Task<bool> HeartCount()
        {
            return await DisplayAlert("You have no hearts to give :(\n\nEarn hearts by answering questions or purchase them in Lanberix Settings.");
        }

        /// <summary>
        /// Shows the alert on the carousel's current page with an empty title. Accept is "Purchase"
        /// and cancel is "OK", so true means the user chose Purchase.
        /// </summary>
        public static async Task<bool> DisplayAlert(string Message)
        {
            return await App.MainCarousel0.CurrentPage.DisplayAlert("", Message, "Purchase", "OK");
        }

		/// <summary>
		/// Rows are split on "[r]" and columns on "[c]"; LiveThread1 supplies them in the order
		/// User_Id, User0, Phone, Email. Rows are handled one at a time and each may prompt the
		/// user. Return[0] collects "Values[1][c]Values[2][r]" for each accepted contact; Return[1]
		/// becomes "i" once any contact reports "Invited".
		/// </summary>
		public static async Task<string[]> GuestLocal(string Data)
		{
			int ContactMax = 100;
			int I = 0;

			string[] Cols;
			string[] Return = new string[2];

			Return[0] = "";
			Return[1] = "";

			string[] S = Data.Split(new String[] { "[r]" }, StringSplitOptions.None);
			foreach (string S0 in S)
			{
				// Empty pieces are skipped, such as the one left after a trailing "[r]".
				if (S0.Length > 0)
				{
					Cols = S0.Split(new String[] { "[c]" }, StringSplitOptions.None);
					// The signed-in user's own row is never offered.
					if (Cols[0] != App.UserId)
					{
						List<string> Values = await App.PlacePage0.LiveContactNewTappedNew(Cols[2], Cols[3], Cols[1] + " hasn't signed up yet. Send an invitation?", Cols[0], Cols[1]);
						if (Values != null && Values.Count != 0)
						{
							if (Values[0] == "True")
							{
								Return[0] += Values[1] + "[c]" + Values[2] + "[r]";
								I++;
								if (I > ContactMax)
									break;
							}

							// An invited contact adds nothing to Return[0], and Return[1] stays
							// "i" once it has been set.
							if (Values[0] == "Invited")
								Return[1] = "i";
						}
					}
				}
			}

			return Return;
		}
	
    }

    public class Location
    {
        /// <summary>
        /// Used both as DesiredAccuracy and as the minimum distance, in meters, between listener
        /// updates.
        /// </summary>
        private const int AccuracyMeters = 7;// Meters
        /// <summary>
        /// Compared with DistanceGet's result, which is in feet.
        /// </summary>
        private const int ChangeFeet = 20;//  Feet
        /// <summary>
        /// Sets the listener interval and also forces a report once the last report is older than
        /// this.
        /// </summary>
        private const int IntervalMax = 60;//  Seconds
        /// <summary>
        /// A fix fetched within this many seconds is reused by PositionSet without asking the
        /// geolocator.
        /// </summary>
        private const int IntervalMin = 30;//  Seconds

        public bool Enabled = false;
        int Count = 0;

        public string Status;

        /// <summary>
        /// PositionSave and PositionDate hold the latest fix and when it was fetched; PositionSave1
        /// and PositionDate1 hold the last fix sent to the server and when. PositionDate1 starts at
        /// DateTime.MinValue, so the first fix always counts as overdue.
        /// </summary>
        DateTime PositionDate;
        DateTime PositionDate1;//set when reported
        Position PositionSave;//set in PositionSet
        Position PositionSave1;

        /// <summary>
        /// Once Enabled, returns true without checking availability again and only refreshes Status
        /// while it is "w". Otherwise it checks the permission and the geolocator, then starts
        /// listening. Any exception disables tracking and sets Status to "x". PositionSet and
        /// PositionGet both call it first.
        /// </summary>
        public bool Beg()
        {
            if (Enabled)
            {
                if (Status == "w")
                    Status = DependencyService.Get<Interface0>().PermissionLocation();

                return true;
            }

            try
            {
				Status = DependencyService.Get<Interface0>().PermissionLocation();

				if (Status == "x")
					return false;

				var Locator0 = CrossGeolocator.Current;
                if (!Locator0.IsGeolocationAvailable || !Locator0.IsGeolocationEnabled)
                {
                    Status = "x";
                    return false;
                }

                CrossGeolocator.Current.DesiredAccuracy = AccuracyMeters;
                // Enabled is set before Start because Start is async void and returns at its first
                // await; if listening then fails, Start clears Enabled again.
                Enabled = true;
                Start();
            }
            catch
            {
                Enabled = false;
                Status = "x";
                return false;
            }

            return true;
        }

        // A failed start is caught here, as Beg's own failures are: the next Beg tries again.
        public async void Start()
        {
            try
            {
                await StartListening();
            }
            catch
            {
                Enabled = false;
                Status = "x";
            }
        }

        /// <summary>
        /// Returns early while the geolocator is already listening, so PositionChanged is never
        /// subscribed twice. The handler is attached only after StartListeningAsync succeeds, so a
        /// throw leaves it unsubscribed.
        /// </summary>
        async Task StartListening()
        {
            if (CrossGeolocator.Current.IsListening)
                return;

            // Arguments are 60 s minimum time, 7 m minimum distance and heading included. The
            // fully qualified name selects the plugin's ListenerSettings instead of this
            // namespace's class of the same name.
            await CrossGeolocator.Current.StartListeningAsync
                (
                TimeSpan.FromSeconds(IntervalMax), AccuracyMeters, true, new Plugin.Geolocator.Abstractions.ListenerSettings()
                );
            CrossGeolocator.Current.PositionChanged += PositionChanged;
        }

        //This will run every x seconds even if not moved
        void PositionChanged(object sender, PositionEventArgs e)
        {
            Count++;

            if (e == null)
                return;

            // The event's own position is not used: PositionSet reuses the cached fix within 30 s
            // or fetches a new one, and its task is not awaited.
            PositionSet("l");
        }

        /// <summary>
        /// Sends the cached PositionSave with Event "t" and fetches nothing; it does not change the
        /// report state. With no fix yet, the null access throws inside the try and nothing is
        /// sent. Always returns "".
        /// </summary>
        public async Task<string> PositionTest()
        {
            bool F;
            string U = "";

            F = false;
            // A signed-in session uses App.UserId, otherwise the saved Settings.UserId; with
            // neither, nothing is sent.
            if (App.LoginF)
            {
                if (App.UserId != null && App.UserId != "")
                {
                    F = true;

                    U = App.UserId;
                }
            }
            else
            {
                if (Settings.UserId != null && Settings.UserId != "")
                {
                    F = true;

                    U = Settings.UserId;
                }
            }

            if (F)
            {
                try
                {
                    var X = new RestService.RestService(Constants.UrlRest);
                    List<string> Values = await X.Get("AppServiceLocalLocationSet", "UserId=" + U + "&FcmToken=" + CrossFirebasePushNotification.Current.Token + "&Event=t" + "&Latitude=" + PositionSave.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&Longitude=" + PositionSave.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                catch { }
            }

            return "";
        }

        /// <summary>
        /// Tries once more after 5 seconds when the first attempt gives null (no permission, no fix
        /// or a zero coordinate).
        /// </summary>
        public async Task<Position> PositionSetRetry(string Event)
        {
            Position k = await PositionSet(Event);
            if (k == null)
            {
                await Task.Delay(5000);

                k = await PositionSet(Event);
            }

            return k;
        }

        /// <summary>
        /// Event "a" forces both a fresh fetch and a report, "n" forces a report, and other codes
        /// such as "l" and "m" may reuse the cache and report only on change. Returns the current
        /// fix, or null.
        /// </summary>
        public async Task<Position> PositionSet(string Event)
        {
            //Get Position
            //Check for change
            //Report to App Service

            string UserId0 = "";

			if (!Beg())
                return null;

			// Example: a fix fetched at 10:00:00 is returned as-is for an "m" call at 10:00:20; a
			// call at 10:00:31 fetches a new one.
			if (Event != "a" && PositionSave != null && PositionDate >= DateTime.Now - new TimeSpan(0, 0, 0, IntervalMin))
				return PositionSave;

			PositionSave = await PositionGet();
            PositionDate = DateTime.Now;

            // A zero latitude or longitude counts as no fix.
            if (PositionSave == null || PositionSave.Latitude == 0 || PositionSave.Longitude == 0)
                return null;

			int Distance;

            // With no fix reported yet, 9999 feet exceeds ChangeFeet and forces a report.
            if (PositionSave1 == null || PositionSave1.Latitude == 0 || PositionSave1.Longitude == 0)
                Distance = 9999;
            else
			    Distance = DistanceGet(PositionSave.Latitude, PositionSave.Longitude, PositionSave1.Latitude, PositionSave1.Longitude);

			bool F = false;
			if (App.LoginF)
			{
				if (App.UserId != null && App.UserId != "")
				{
					F = true;

					UserId0 = App.UserId;
				}
			}
			else
			{
				if (Settings.UserId != null && Settings.UserId != "")
				{
					F = true;

					UserId0 = Settings.UserId;
				}
			}

			DateTime DateIntervalMax = DateTime.Now - new TimeSpan(0, 0, 0, IntervalMax);
			// Example: with Event "l", a 12-foot move 45 s after the last report sends nothing;
			// the same move 61 s after it sends a report.
			var Ch = Event == "a" || Event == "n" || Distance >= ChangeFeet || PositionDate1 < DateIntervalMax;
			if (F && Ch)
            {
                // Marked as reported before the request is made; if the request throws, the mark
                // stays, so the next report waits for 20 feet of movement or 60 seconds.
                PositionSave1 = PositionSave;
                PositionDate1 = DateTime.Now;

                try
                {
					var X = new RestService.RestService(Constants.UrlRest);
                    List<string> Values = await X.Get("AppServiceLocalLocationSet", "UserId=" + UserId0 + "&FcmToken=" + CrossFirebasePushNotification.Current.Token + "&Event=" + Event + "&Latitude=" + PositionSave.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&Longitude=" + PositionSave.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    // No answer: the position counts as not reported, so the next fix reports it.
                    if (Values.Count == 0) PositionSave1 = null;
                }
                catch { }
            }
       
            return PositionSave;
        }

        /// <summary>
        /// Makes up to three attempts with a 1-second timeout each and keeps the first non-zero
        /// fix. The catch is outside the loop, so an exception such as a timeout ends all remaining
        /// attempts and the method returns null.
        /// </summary>
        private async Task<Position> PositionGet()
        {
            Position Position0 = null;

            if (!Beg())
                return null;

            try
            {
                var Locator0 = CrossGeolocator.Current;
                Locator0.DesiredAccuracy = AccuracyMeters;

                if (!Locator0.IsGeolocationAvailable || !Locator0.IsGeolocationEnabled)
                    return null;

                for (int i = 0; i < 3; i++)
                {
                    Position0 = await Locator0.GetPositionAsync(TimeSpan.FromSeconds(1), null, true);

                    if (Position0 != null && Position0.Latitude != 0 && Position0.Longitude != 0)
                        break;
                }
            }
            catch (Exception X) { }

            if (Position0 == null || Position0.Latitude == 0 || Position0.Longitude == 0)
                return null;

			return Position0;
        }

        /// <summary>
        /// Returns the cached fix without fetching; null when Beg fails or no fix exists yet.
        /// </summary>
        private Position PositionGetSave()
        {
            if (!Beg())
                return null;

            if (PositionSave != null) 
                return PositionSave;

            return null;
        }

        /// <summary>
        /// Converts miles to feet and truncates: 0.01 miles gives 52.8, which becomes 52.
        /// </summary>
        public static int DistanceGet(double Latitude0, double Longitude0, double Latitude1, double Longitude1)
        {
			var CoordinateN = new Coordinates(Latitude0, Longitude0);
			var CoordinateP = new Coordinates(Latitude1, Longitude1);

			return (int)(CoordinateN.DistanceTo(CoordinateP, UnitOfLength.Miles) * 5280);
        }

        /// <summary>
        /// Examples: 0 gives "Here", 300 gives "300 feet", 2640 gives "0.5 miles", exactly 5280
        /// gives "1 mile", and 60000 rounds to "11 miles". "a" appends " away", "w" and "r" prefix
        /// "within"/"Within", and other flags leave the text bare; "Here" is never decorated.
        /// </summary>
        public static string DistanceString(int Distance, string AwayWithinF)
        {
            string Return = "";

            if (Distance == 0)
                Return = "Here";
            else
            if (Distance < 528)
                Return = Distance.ToString() + " feet";
            else
            if (Distance == 5280)
                Return = "1 mile";
            else
            if (Distance < 52800)
                Return = Math.Round((double)Distance / 5280, 2).ToString() + " miles";
            else
                Return = Math.Round((double)Distance / 5280, 0).ToString() + " miles";

            if (Return != "Here")
            {
                switch (AwayWithinF)
                {
                    case "a":
                        Return = Return + " away"; 
                        break;
                    case "w":
                        Return = "within " + Return;
                        break;
					case "r":
						Return = "Within " + Return;
						break;
				}
            }

            return Return;
        }

        /// <summary>
        /// Indexes outside 0 to 7 return -1.
        /// </summary>
        public static int MiscLocalDistanceFeetIndex(int Range)
        {
            int RangeFeet = -1;

            switch (Range)
            {
                case 0: RangeFeet = 50; break;//1=Neighborhood=50 feet
                case 1: RangeFeet = 100; break;//2=Block=100 feet
                case 2: RangeFeet = 500; break;//3=Several=500 feet
                case 3: RangeFeet = (int)(0.25 * 5280); break;//4=Near=1320 feet
                case 4: RangeFeet = 1 * 5280; break;//5=Here=1 mle
                case 5: RangeFeet = 10 * 5280; break;//6=Town=10 miles
                case 6: RangeFeet = 50 * 5280; break;//7=Region=50 miles
                case 7: RangeFeet = 100 * 5280; break;//8=World=100 miles
            }

            return RangeFeet;
        }

        /// <summary>
        /// Uses 364320 feet (69 miles) per degree of latitude, so 5280 feet gives about 0.01449
        /// degrees.
        /// </summary>
        public static double MiscLocalDistanceLatitude(int RangeFeet)
        {
            return RangeFeet / 364320.0;
        }
        /// <summary>
        /// A degree of longitude shrinks with cos(latitude): at 60 degrees, 5280 feet gives about
        /// 0.02891 degrees. Near ±90 degrees the divisor approaches zero and the span grows without
        /// bound.
        /// </summary>
        public static double MiscLocalDistanceLongitude(int RangeFeet, double Latitude)
        {
            return RangeFeet / 365228.16 / Math.Cos(Latitude * (Math.PI / 180.0));
        }
    }

    /// <summary>
    /// Latitude and longitude in degrees; the setters are private, so a value cannot change after
    /// construction.
    /// </summary>
    public class Coordinates
    {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public Coordinates(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    /// <summary>
    ///     Extensions for Coordinates class
    /// </summary>
    public static class CoordinatesDistanceExtensions
    {
        /// <summary>
        ///     Calculate distance between two points in latitude and longitude.
        /// </summary>
        /// <param name="baseCoordinates"></param>
        /// <param name="targetCoordinates">Second point</param>
        /// <returns>Distance in Kilometers</returns>
        public static double DistanceTo(this Coordinates baseCoordinates, Coordinates targetCoordinates)
        {
			return DistanceTo(baseCoordinates, targetCoordinates, UnitOfLength.Kilometers);
		}

        /// <summary>
        ///     Calculate distance between two points in latitude and longitude.
        /// </summary>
        /// <param name="baseCoordinates"></param>
        /// <param name="targetCoordinates">Second point</param>
        /// <param name="unitOfLength">Unit of length</param>
        /// <returns>Distance in the given unit of length</returns>
        public static double DistanceTo(this Coordinates baseCoordinates, Coordinates targetCoordinates, UnitOfLength unitOfLength)
        {
            // Spherical law of cosines: the central angle in radians is turned into degrees, times
            // 60 nautical miles per degree, times 1.1515 statute miles per nautical mile.
            var baseLatitude = baseCoordinates.Latitude * (Math.PI / 180.0);
            var baseLongitude = baseCoordinates.Longitude * (Math.PI / 180.0);
            var targetLatitude = targetCoordinates.Latitude * (Math.PI / 180.0);
            var longitudeDelta = targetCoordinates.Longitude * (Math.PI / 180.0) - baseLongitude;

            double k = Math.Sin(baseLatitude) * Math.Sin(targetLatitude) + Math.Cos(baseLatitude) * Math.Cos(targetLatitude) * Math.Cos(longitudeDelta);
            // Rounding can push k just above 1 for identical points, where Acos would return NaN;
            // only this upper bound is clamped.
            k = Math.Acos(Math.Min(k, 1));
            k = k * 180 / Math.PI;
            k = k * 60 * 1.1515;

			return unitOfLength.ConvertFromMiles(k);
		}
    }

    /// <summary>
    /// The constructor is private, so only the three static instances exist; each multiplies a
    /// distance in miles by its factor.
    /// </summary>
    public class UnitOfLength
    {
        private readonly double _fromMilesFactor;

        private UnitOfLength(double fromMilesFactor)
        {
            _fromMilesFactor = fromMilesFactor;
        }

        public double ConvertFromMiles(double input)
        {
            return input * _fromMilesFactor;
        }

        public static UnitOfLength Kilometers = new UnitOfLength(1.609344);
        public static UnitOfLength NauticalMiles = new UnitOfLength(0.8684);
        public static UnitOfLength Miles = new UnitOfLength(1);
    }

    public class ListenerSettings
    {
        public ActivityType ActivityType { get; set; }
        public bool AllowBackgroundUpdates { get; set; } = true;
        public bool DeferLocationUpdates { get; set; } = false;
        public double? DeferralDistanceMeters { get; set; } = 20;
        public TimeSpan? DeferralTime { get; set; } = TimeSpan.FromMinutes(5);
        public bool ListenForSignificantChanges { get; set; } = false;
        public bool PauseLocationUpdatesAutomatically { get; set; } = true;

    }

    #endregion LocalLib

}
