using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using LocalDevice;
using Xunit;

namespace Local.Tests
{
    /// <summary>
    /// Other users' phones as the web service sees them: the calls their app makes (sign-up,
    /// position, chats, questions, answers, hearts), so a test's phone finds their data.
    /// </summary>
    public static class Web
    {
        static readonly HttpClient Client = new HttpClient();

        public static List<string> Get(string Url, string Method, params string[] NameValue)
        {
            var Query = new StringBuilder();
            for (int i = 0; i + 1 < NameValue.Length; i += 2)
                Query.Append(NameValue[i]).Append('=').Append(Uri.EscapeDataString(NameValue[i + 1])).Append('&');
            string Body = Client.GetStringAsync(Url + "/italkservice.asmx/" + Method + "?" + Query + "KeyService=" + Constants.KeyService).Result;
            return XDocument.Parse(Body).Root.Elements().Select(x => x.Value).ToList();
        }

        /// <summary>Signs a user up and reports the position; gives the user's id.</summary>
        public static string User(string Url, string Name, double Latitude, double Longitude)
        {
            string Id = Lib.MyMiscCrypto.CreateKey1(16);
            Get(Url, "AppServiceSettingsSet", "Key", App.KeyMethod, "UserId", Id, "User0", Name, "Password", "pw", "Email", Name + "@example.com",
                "Data", "User0|string|" + Name + "|Password|string|pw|Email|string|" + Name + "@example.com");
            Get(Url, "AppServiceLocalLocationSet", "UserId", Id, "FcmToken", "token-" + Id, "Event", "t", "Latitude", Latitude.ToString(), "Longitude", Longitude.ToString());
            return Id;
        }

        /// <summary>
        /// A new chat: F "l" everyone within Range (index) of the point, "c" the users ContactIds.
        /// Gives the chat's id.
        /// </summary>
        public static string Chat(string Url, string UserId, string Name, string Text, double Latitude, double Longitude, string F = "l", string ContactIds = "", int Range = 0, string Image = "")
        {
            string ChatId = Lib.MyMiscCrypto.CreateKey1(8);
            Get(Url, "AppServiceLocalEnterBeg_A", "LocationContactF", F, "ChatId", ChatId, "UserId", UserId, "UserName", Name, "MessageId", Lib.MyMiscCrypto.CreateKey1(8),
                "Comment", Text, "FcmToken", "token-" + UserId, "Latitude", Latitude.ToString(), "Longitude", Longitude.ToString(), "Range", Range.ToString(),
                "ImageFile", Image, "ContactUserId", ContactIds, "Note", F == "c" ? "Private message" : "Public message");
            return ChatId;
        }

        /// <summary>A message in a chat, or an expert's answer to a question.</summary>
        public static List<string> Reply(string Url, string ChatId, string UserId, string Name, string Text) =>
            Get(Url, "AppServiceLocalEnterNext_A", "AppF", "l", "ChatId", ChatId, "UserId", UserId, "UserName", Name, "MessageId", Lib.MyMiscCrypto.CreateKey1(8),
                "Comment", Text, "FcmToken", "token-" + UserId, "ImageFile", "");

        /// <summary>A QA question; gives its id.</summary>
        public static string Question(string Url, string UserId, string Name, string Text) =>
            Get(Url, "AppServiceCustomerEnterBeg_A", "Key", "k", "CustomerId", UserId, "CustomerName", Name, "Comment", Text, "FcmToken", "token-" + UserId)[1];

        /// <summary>Stores the user's saved places (name, point, range index) as the app writes them.</summary>
        public static void Places(string Url, string UserId, params (string Name, double Latitude, double Longitude, int Range)[] List0)
        {
            var Places0 = new System.Collections.ObjectModel.ObservableCollection<Place>();
            foreach (var P in List0)
            {
                int Feet = Location.MiscLocalDistanceFeetIndex(P.Range);
                double Lat0 = Location.MiscLocalDistanceLatitude(Feet), Lon0 = Location.MiscLocalDistanceLongitude(Feet, P.Latitude);
                Places0.Add(new Place { ViewcellF = "p", Name = P.Name, Text = Location.DistanceString(Feet, "r"), RangeLatitudeMin = P.Latitude - Lat0, RangeLatitudeMax = P.Latitude + Lat0, RangeLongitudeMin = P.Longitude - Lon0, RangeLongitudeMax = P.Longitude + Lon0 });
            }
            Set(Url, UserId, "Place_List", Xml(Places0));
        }

        /// <summary>Stores the user's contacts (name, user id) as the app writes them.</summary>
        public static void Contacts(string Url, string UserId, params (string Name, string UserId)[] List0) =>
            Set(Url, UserId, "Contact_List", Xml(new System.Collections.ObjectModel.ObservableCollection<Contact>(List0.Select(x =>
                new Contact { ViewcellF = "c", UserGroupF = "u", Name = x.Name, UserId = x.UserId, UserInitial = x.Name.Substring(0, 1).ToUpper(), UserImage = "ball_blue_36.png", UserTextcolor = "#FFFFFF" }))));

        static string Xml<T>(T List0)
        {
            var Writer = new System.IO.StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(Writer, List0);
            return Writer.ToString();
        }

        static void Set(string Url, string UserId, string Column, string Xml) =>
            Get(Url, "AppServiceSet", "Key", App.KeyMethod, "Table", "Users", "Query", "User_Id='" + UserId + "'", "Data", Column + "|nstring|" + System.Net.WebUtility.UrlEncode(Xml));

        /// <summary>A photo in the app's bucket, as the app uploads one with a message.</summary>
        public static void Photo(string Url, string Name) =>
            Client.PutAsync(Url + "/app-bucket1/file/" + Name, new ByteArrayContent(new byte[] { 1, 2, 3 })).Result.EnsureSuccessStatusCode();

        /// <summary>The server's rows for a query (the app's generic read), column 0 of each.</summary>
        public static List<string> Select(string Url, string Query, string Column) =>
            Get(Url, "AppServiceGet_A", "Key", App.KeyMethod, "Query", Query, "Data", Column + "|string", "F", "")
                .Skip(1).SelectMany(x => x.Split("[r]", StringSplitOptions.RemoveEmptyEntries)).Select(x => x.Split("[c]")[0]).ToList();
    }

    /// <summary>
    /// The harness with the jobs' own helpers: a user logged in on the phone, and commands that
    /// find their element on the screen the last command printed (the phone was idle since).
    /// </summary>
    public class Jobs : Harness
    {
        static string Last;

        /// <summary>Starts the phone with a user signed up (by the web service) and logged in.</summary>
        public string StartAs(string User0, double Latitude = 40.7128, double Longitude = -74.0060)
        {
            string Id = Web.User(Url, User0, Latitude, Longitude), Data = Folder();
            Environment.SetEnvironmentVariable("LOCAL_DATA", Data);
            Helpers.Settings.User0 = User0;
            Helpers.Settings.Password = "pw";
            Helpers.Settings.UserId = Id;
            return Start(Data, Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture), Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>Starts the phone; the notes' filter chips start as in a new process.</summary>
        public new string Start(string Data = null, string Latitude = "40.7128", string Longitude = "-74.0060")
        {
            Last = null;
            NotePage.ShowTextF = NotePage.ShowMediaF = NotePage.ShowAnsweredF = NotePage.ShowUnansweredF = true;
            return base.Start(Data, Latitude, Longitude);
        }

        /// <summary>Runs one device command; gives what it printed, the notifications left out.</summary>
        public static string Act(string Command)
        {
            Last = Phone.Do(Command);
            int End = Last.IndexOf("-- notifications --", StringComparison.Ordinal);
            return End < 0 ? Last : Last.Substring(0, End);
        }

        /// <summary>Acts on the first screen line holding Label.</summary>
        public static string Act(string Verb, string Label, string Rest = "") => Act(Verb + " " + Screen.Num(Last ??= Phone.Screen(), Label) + (Rest == "" ? "" : " " + Rest));

        /// <summary>Acts on the screen line whose text is exactly Line.</summary>
        public static string On(string Verb, string Line, string Rest = "") => Act(Verb + " " + Num(x => x == Line, Line) + (Rest == "" ? "" : " " + Rest));

        /// <summary>The number of the line after the first one holding Label.</summary>
        public static int Below(string Label) => Screen.Num(Last ??= Phone.Screen(), Label) + 1;

        /// <summary>Taps the first tappable line holding Text (not the list row around it).</summary>
        public static string Tap(string Text) => Act("tap " + Num(x => x.StartsWith("[tap] ") && x.Contains(Text), Text));

        static string Num(Func<string, bool> Match0, string What)
        {
            string Text = Last ??= Phone.Screen();
            int Start0 = Text.LastIndexOf("\n== ", StringComparison.Ordinal);
            foreach (string Line0 in Text.Substring(Start0 < 0 ? 0 : Start0).Split('\n'))
            {
                Match M = Regex.Match(Line0, @"^\s*(\d+) (.*)$");
                if (M.Success && Match0(M.Groups[2].Value.Trim()))
                    return M.Groups[1].Value;
            }
            throw new InvalidOperationException("No line \"" + What + "\" on the screen:\n" + Text);
        }

        /// <summary>The row count of the first list on the screen.</summary>
        public static int Rows(string Screen0) => int.Parse(Regex.Match(Screen0, @"\[list\] (\d+) rows").Groups[1].Value);

        public static string UserId => Phone.Run(() => App.UserId);
    }

    public class NoteTests : Jobs
    {
        const double Lat = 40.7128, Lon = -74.0060;

        [Fact]
        public void NoteListsShowTheServersRowsAndOpenTheirChat()
        {
            StartAs("demo_admin");
            string Admin = UserId;
            string Bob = Web.User(Url, "bob", 40.7130, -74.0055), Carl = Web.User(Url, "carl", 40.7135, -74.0050), Far = Web.User(Url, "far", 41.5, -73.0);
            string Near = Web.Chat(Url, Bob, "bob", "bob nearby", 40.7130, -74.0055);
            Web.Chat(Url, Far, "far", "far away", 41.5, -73.0);
            Web.Chat(Url, Carl, "carl", "carl to me", 40.7135, -74.0050, "c", Admin);
            Web.Chat(Url, Admin, "demo_admin", "me to carl", Lat, Lon, "c", Carl);

            string S = Act("tap", "message_black");
            Assert.Contains("carl to me", S);
            Assert.Contains("me to carl", S);
            Assert.DoesNotContain("bob nearby", S);

            S = On("tap", "[tap] History");
            Assert.Contains("me to carl", S);
            Assert.DoesNotContain("carl to me", S);

            S = On("tap", "[tap] Nearby");
            Assert.Contains("bob nearby", S);
            Assert.DoesNotContain("far away", S);
            Assert.DoesNotContain("to me", S);

            // demo_admin's dot on a new note sends the canned reply; the cleared dot shows by its
            // name (bob's own picture may be an orange ball too).
            S = On("tap", "[tap] ball_orange_36.png");
            Assert.Contains("[tap] NewImage", S);
            Assert.Contains("Go to the menu and select QA", Web.Get(Url, "AppServiceLocalCustomerWait_B", "ChatId", Near, "UserId", Bob)[2]);

            S = On("tap", "[label] bob nearby");
            Assert.Contains("== MainPage", S);
            Assert.Contains("[label] bob nearby", S);
            Assert.Contains("Go to the menu and select QA", S);
        }

        [Fact]
        public void NearbyNotesOnAPhoneWritingDecimalCommas()
        {
            var Culture0 = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                StartAs("ann");
                string Bob = Web.User(Url, "bob", 40.7130, -74.0055);
                Web.Chat(Url, Bob, "bob", "bob nearby", 40.7130, -74.0055);

                Act("tap", "message_black");
                string S = On("tap", "[tap] Nearby");
                Assert.Contains("[label] bob nearby", S);
                Assert.Contains("[label] 156 feet away", S);
            }
            finally
            {
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = Culture0;
            }
        }

        [Fact]
        public void QaNotesFilterAnsweredAndSearchTheArchive()
        {
            StartAs("ann");
            string Bob = Web.User(Url, "bob", 40.7130, -74.0055), Carl = Web.User(Url, "carl", 40.7135, -74.0050);
            Web.Reply(Url, Web.Question(Url, Bob, "bob", "Where is the best pizza downtown"), Carl, "carl", "Try Joe's");
            Web.Question(Url, Bob, "bob", "Will it rain today");
            string Bike = Web.Question(Url, Carl, "carl", "How do I fix a flat bike tire");
            Web.Reply(Url, Bike, Carl, "carl", "Anyone?");
            Web.Get(Url, "AppServiceCustomerEnd", "ConversationId", Bike);

            Act("tap", "message_black");
            string S = On("tap", "[tap] QA");
            Assert.Equal(4, Rows(S));

            S = On("tap", "[tap] - Answered");
            Assert.DoesNotContain("best pizza", S);
            Assert.Contains("rain today", S);
            Assert.Contains("flat bike tire", S);

            // Keywords search the archived questions: the live one is not found.
            foreach (string Words in new[] { "rain", "bike tire" })
            {
                On("tap", "[tap] keyword_white_96.png");
                Act("type", "[entry]", Words);
                S = Act("tap", "OK");
                Assert.Equal(Words == "rain" ? 0 : 2, Rows(S));
            }

            S = On("tap", "[label] How do I fix a flat bike tire");
            Assert.Contains("== MainPage", S);
            Assert.Contains("[label] QA", S);
            Assert.Contains("Anyone?", S);
        }

        [Fact]
        public void NotesLoadTheNextPageAtTheEndAndPullReloads()
        {
            StartAs("ann");
            string Ann = UserId, Bob = Web.User(Url, "bob", 40.7130, -74.0055);
            for (int i = 1; i <= 30; i++)
                Web.Chat(Url, Ann, "ann", "note " + i, Lat, Lon, "c", Bob);

            string S = Act("tap", "message_black");
            Assert.Equal(26, Rows(S));
            Assert.Contains("note 30", S);

            Act("scroll", "[list]");
            S = Act("scroll", "[list]");
            Assert.Equal(31, Rows(S));
            S = Act("scroll", "[list]");
            Assert.Contains("note 1\n", S);

            Web.Chat(Url, Bob, "bob", "came later", 40.7130, -74.0055, "c", Ann);
            S = Act("pull", "[list]");
            Assert.Equal(26, Rows(S));
            Assert.Contains("came later", S);

            // No saved places: the Places list stays empty and the pull ends.
            On("tap", "[tap] Places");
            S = Act("pull", "[list]");
            Assert.Equal(0, Rows(S));
            Assert.DoesNotContain("refreshing", S);
        }

        [Fact]
        public void TextAndMediaFilters()
        {
            StartAs("ann");
            string Ann = UserId, Bob = Web.User(Url, "bob", 40.7130, -74.0055);
            Web.Chat(Url, Bob, "bob", "just text", 40.7130, -74.0055, "c", Ann);
            Web.Chat(Url, Bob, "bob", "with photo", 40.7130, -74.0055, "c", Ann, Image: "PHOTO1_384_256_Large.png");
            Web.Question(Url, Bob, "bob", "A question in words only");

            string S = Act("tap", "message_black");
            Assert.Contains("just text", S);

            S = On("tap", "[tap] - Text");
            Assert.DoesNotContain("just text", S);
            Assert.Contains("with photo", S);
            Assert.True(Phone.Run(() => App.NotePage0.NoteList[1].ShowMediaF));

            // The QA list has its own chips; the Text filter leaves its rows alone.
            Assert.Contains("[label] A question in words only", On("tap", "[tap] QA"));
            Assert.True(Phone.Run(() => App.NotePage0.NoteList[1].ShowTextF));

            On("tap", "[tap] Me");
            On("tap", "[tap] + Text");
            S = On("tap", "[tap] - Media");
            Assert.Contains("just text", S);
            Assert.Contains("with photo", S);
            Assert.False(Phone.Run(() => App.NotePage0.NoteList.Any(x => x.ShowMediaF)));
        }
    }
}
