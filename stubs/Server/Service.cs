using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

namespace Server;

// The web service's methods (italkservice.asmx), each answering what the app's callers read.
// Calls run one at a time on one SQLite connection.
public class Service
{
    readonly SqliteConnection Db;
    readonly string DataFolder;
    readonly object Gate = new();
    Dictionary<string, (string Raw, string Decoded)> P;
    DateTime LastDate;

    // Methods whose Key must be App.KeyMethod (AppServiceCustomerEnter* send their own echo key).
    static readonly HashSet<string> Keyed = new() { "AppServiceGet_A", "AppServiceSet", "AppServiceDelete", "AppServiceSettingsSet", "AppServiceLocalHeartBuy" };
    // Users columns the server keeps itself; AppServiceSettingsSet does not overwrite them.
    static readonly HashSet<string> ServerOwned = new(StringComparer.OrdinalIgnoreCase) {
        "User_Id", "Create_Date", "Count_Heart_Receive", "Count_Heart_Buy", "Count_Heart_Sell", "Count_Heart_Net", "Count_Heart_Send",
        "Count_Question", "Latitude", "Longitude", "Location_Date", "FcmToken", "Range" };

    public Service(SqliteConnection Db, string DataFolder)
    {
        this.Db = Db;
        this.DataFolder = DataFolder;
    }

    public List<string> Call(string Method, Dictionary<string, (string, string)> Params)
    {
        lock (Gate)
        {
            P = Params;
            if (Q("KeyService").Split('?')[0] != Program.KeyService || (Keyed.Contains(Method) && Q("Key") != Program.KeyMethod))
                return L("Error");
            try
            {
                return Method switch
                {
                    "AppServiceLogin" => Login(),
                    "AppServiceForgot" => Forgot(),
                    "AppServiceSettingsSet" => SettingsSet(),
                    "AppServiceGet_A" => GetA(),
                    "AppServiceSet" => L("True", Sql.Update(Db, Q("Table"), Q("Query"), Q("Data").Split('|')).ToString()),
                    "AppServiceDelete" => L("True", Sql.Delete(Db, Q("Table"), Q("Query")).ToString()),
                    "AppServiceLocalLocationSet" => LocationSet(),
                    "AppServiceLocalRange" => LocalRange(),
                    "AppServiceLocalHeartAdd" => HeartAdd(),
                    "AppServiceLocalHeartBuy" => HeartBuy(),
                    "AppServiceLocalLikeSet" => LikeSet(),
                    "AppServiceLocalEnterBeg_A" => LocalEnter(true),
                    "AppServiceLocalEnterNext_A" => LocalEnter(false),
                    "AppServiceLocalCustomerWait_B" => LocalWait(),
                    "AppServiceLocalCustomerWaitQa" => LocalWaitQa(),
                    "AppServiceLocalCustomerEnd" => LocalEnd(),
                    "AppServiceCustomerEnterBeg_A" => CustomerEnter(true),
                    "AppServiceCustomerEnterNext_A" => CustomerEnter(false),
                    "AppServiceCustomerWait_A" => CustomerWait(),
                    "AppServiceCustomerRate" => CustomerRate(),
                    "AppServiceCustomerTimeout" or "AppServiceCustomerEnd" => CustomerEnd(),
                    _ => L("Error")
                };
            }
            catch (Exception X)
            {
                Console.Error.WriteLine(Method + ": " + X.Message);
                return Method == "AppServiceGet_A" ? L("False", "") : L("Error", X.Message);
            }
        }
    }

    // ---- Account

    List<string> Login()
    {
        var U = Row("select User_Id from Users where User0<>'' and User0=@0 and Password=@1", Q("User0"), Q("Password"));
        return U == null ? L("False", "Login failed") : L("True", S(U["User_Id"]));
    }

    // The password is "sent" as a file in <data>/outbox.
    List<string> Forgot()
    {
        string Email = Q("Email").Trim();
        var Us = Rows("select User0, Password from Users where Email<>'' and lower(Email)=lower(@0)", Email);
        if (Us.Count == 0) return L("False", "No account uses the e-mail address " + Email + ".");
        var Sb = new StringBuilder("To: " + Email + "\nSubject: Your password\n\n");
        foreach (var U in Us) Sb.Append("User name: " + S(U["User0"]) + "\nPassword: " + S(U["Password"]) + "\n\n");
        string Outbox = Path.Combine(DataFolder, "outbox");
        Directory.CreateDirectory(Outbox);
        File.WriteAllText(Path.Combine(Outbox, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + string.Concat(Email.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '@' ? c : '_')) + ".txt"), Sb.ToString());
        return L("True", "Your password has been sent to " + Email + ".");
    }

    // Saves the account and settings; a new UserId is a sign-up.
    List<string> SettingsSet()
    {
        string Id = Q("UserId"), User0 = Q("User0"), Password = Q("Password");
        if (Id == "") return L("False", "Settings were not saved");
        if (User0.Trim() == "") return L("False", "Please enter a user name");
        if (Long(Scalar("select count(*) from Users where User0=@0 collate nocase and User_Id<>@1", User0, Id)) > 0)
            return L("False", "User name " + User0 + " is already taken");
        if (Row("select User_Id from Users where User_Id=@0", Id) == null)
        {
            if (Password == "") return L("False", "Please enter a password");
            Exec("insert into Users (User_Id, User0, Create_Date) values (@0, @1, @2)", Id, User0, Now());
        }
        var Columns = Rows("select name from pragma_table_info('Users')").Select(r => S(r["name"])).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var Data = new List<string>();
        string[] D = Q("Data").Split('|');
        for (int i = 0; i + 2 < D.Length; i += 3)
            if (Columns.Contains(D[i].Trim()) && !ServerOwned.Contains(D[i].Trim()))
                Data.AddRange(new[] { D[i], D[i + 1], D[i + 2] });
        Data.AddRange(new[] { "User0", "string", User0 });
        if (P.ContainsKey("Email")) Data.AddRange(new[] { "Email", "string", Q("Email") });
        if (Password != "") Data.AddRange(new[] { "Password", "string", Password });
        Sql.Update(Db, "Users", "User_Id=@w", Data, Id);
        return L("True", Id);
    }

    // ---- Generic SQL (the app's own, translated)

    List<string> GetA()
    {
        string Rows0 = Sql.Select(Db, Q("F") == "e" ? Enc("Query") : Q("Query"), Q("Data"));
        return Rows0 == "" ? L("False", "") : L("True", Rows0);
    }

    // ---- Location, hearts, likes

    List<string> LocationSet()
    {
        string Id = Q("UserId");
        if (Row("select User_Id from Users where User_Id=@0", Id) == null) return L("False", "");
        Exec("update Users set Latitude=@1, Longitude=@2, Location_Date=@3 where User_Id=@0", Id, Program.Double(Q("Latitude")), Program.Double(Q("Longitude")), Now());
        Token(Id);
        return L("True", Id);
    }

    // The range index for the Nearby notes list: the smallest from RangeMin up whose box around
    // the position holds a public chat (RangeMin when none does).
    List<string> LocalRange()
    {
        double Lat = Program.Double(Q("Latitude")), Lon = Program.Double(Q("Longitude"));
        int Min = Math.Clamp(Int(Q("RangeMin")), 0, 7);
        for (int i = Min; i <= 7; i++)
        {
            var B = Box(Lat, Lon, FeetIndex(i));
            if (Long(Scalar("select count(*) from Chat where (Location_ContactF='l' or Location_ContactF='p') and Flag<>'d' and Latitude>@0 and Latitude<@1 and Longitude>@2 and Longitude<@3", B.Lat0, B.Lat1, B.Lon0, B.Lon1)) > 0)
                return L("True", i.ToString());
        }
        return L("True", Min.ToString());
    }

    List<string> HeartAdd()
    {
        string Giver = Q("UserId"), Receiver = Q("ProfileId");
        var G = Row("select Count_Heart_Net from Users where User_Id=@0", Giver);
        if (G == null || Row("select User_Id from Users where User_Id=@0", Receiver) == null) return L("False", "");
        if (Long(G["Count_Heart_Net"]) <= 0) return L("Count", "0");
        Exec("update Users set Count_Heart_Net=Count_Heart_Net-1, Count_Heart_Send=Count_Heart_Send+1 where User_Id=@0", Giver);
        Exec("update Users set Count_Heart_Receive=Count_Heart_Receive+1, Count_Heart_Net=Count_Heart_Net+1 where User_Id=@0", Receiver);
        Exec("update Chat_Message set Heart_Count=Heart_Count+1 where Message_Id=@0", Q("MessageId"));
        Event(Receiver, Q("ChatId"), Giver, Q("UserName"), Q("UserPhoto"), Q("MessageId"), Enc("Comment"), "l", Q("AppF"));
        return L("True", S(Scalar("select Heart_Count from Chat_Message where Message_Id=@0", Q("MessageId"))));
    }

    List<string> HeartBuy()
    {
        string Id = Q("UserId");
        int Count = Int(Q("Count"));
        var U = Row("select Settings_Image_1 from Users where User_Id=@0", Id);
        if (U == null || Count <= 0) return L("False", "");
        Exec("update Users set Count_Heart_Buy=Count_Heart_Buy+@1, Count_Heart_Net=Count_Heart_Net+@1 where User_Id=@0", Id, Count);
        Event(Id, "", Id, Q("UserName"), S(U["Settings_Image_1"]), "", Count + " hearts", "h", "");
        return L("True", S(Scalar("select Count_Heart_Net from Users where User_Id=@0", Id)));
    }

    List<string> LikeSet()
    {
        Exec("insert or replace into Likes (Message_Id, User_Id, Chat_Id, Profile_Id, Column0, LikeF, Create_Date) values (@0, @1, @2, @3, @4, @5, @6)",
            Q("MessageId"), Q("UserId"), Q("ChatId"), Q("ProfileId"), Q("Column"), Q("LikeF"), Now());
        return L("True", "");
    }

    // ---- Local chat

    // Beg: a new chat reaching "l" the users in the sender's range box, "c" the contact, "p" the
    // users in the place's box. Next: a message to a chat or (an expert's answer) a QA conversation.
    // Reply [3]: how many were reached, "n" for nobody.
    List<string> LocalEnter(bool Beg)
    {
        string ChatId = Q("ChatId"), UserId = Q("UserId"), F = Q("LocationContactF");
        bool Qa = ConvTable(ChatId) != null, Known = Qa || Row("select Chat_Id from Chat where Chat_Id=@0", ChatId) != null;
        if (UserId == "" || ChatId == "" || (!Beg && !Known)) return L("False", ChatId, "", "n");
        Token(UserId);
        double? Lat = null, Lon = null;
        var Reached = new List<string>();
        if (Beg && !Known)
        {
            Lat = Program.Double(Q("Latitude"));
            Lon = Program.Double(Q("Longitude"));
            int Range = Int(Q("Range"));
            Exec("insert into Chat (Chat_Id, User_Id, User_Name, User_Photo, Create_Date, Update_Date, Comment, Note0, Latitude, Longitude, Range, Location_ContactF, Contact_User_Id) values (@0, @1, @2, @3, @4, @4, @5, @6, @7, @8, @9, @10, @11)",
                ChatId, UserId, Q("UserName"), Q("UserPhoto"), Now(), Enc("Comment"), Q("Note"), Lat, Lon, Range, F, Q("ContactUserId"));
            if (F == "c")
            {
                // One contact, or several selected together (ids joined with commas).
                foreach (string C in Q("ContactUserId").Split(','))
                    if (C != UserId && Row("select User_Id from Users where User_Id=@0", C) != null) Reached.Add(C);
            }
            else
            {
                if (F == "l") Exec("update Users set Range=@1 where User_Id=@0", UserId, Range);
                var B = Box(Lat.Value, Lon.Value, F == "p" && (Range < 0 || Range > 7) ? Range : FeetIndex(Range));
                Reached = Rows("select User_Id from Users where User_Id<>@0 and Latitude>@1 and Latitude<@2 and Longitude>@3 and Longitude<@4", UserId, B.Lat0, B.Lat1, B.Lon0, B.Lon1).Select(r => S(r["User_Id"])).ToList();
            }
            foreach (string U in Reached) Exec("insert or ignore into Chat_User (Chat_Id, User_Id, Create_Date, CommentF) values (@0, @1, @2, '')", ChatId, U, Now());
        }
        else if (!Qa)
        {
            var U = Row("select Latitude, Longitude from Users where User_Id=@0", UserId);
            Lat = U?["Latitude"] as double?;
            Lon = U?["Longitude"] as double?;
        }
        string MessageId = Q("MessageId") == "" ? NewId() : Q("MessageId");
        int Told = Post(ChatId, "l", UserId, Q("UserName"), Q("UserPhoto"), MessageId, Enc("Comment"), Q("ImageFile"), Lat, Lon, Beg && !Known ? Q("Note") : "");
        int N = Beg && !Known ? Reached.Count : Told;
        return L("True", ChatId, MessageId, N > 0 ? N.ToString() : "n");
    }

    // The whole chat in row shape; [3] the title. Opening a chat joins it and marks it read.
    List<string> LocalWait()
    {
        string ChatId = Q("ChatId");
        Token(Q("UserId"));
        var C = Row("select Note0 from Chat where Chat_Id=@0", ChatId);
        string T = ConvTable(ChatId);
        if (C == null && T == null) return L("False", ChatId, "", "", "");
        string Title = C != null ? S(C["Note0"]) : S(Scalar("select Conversation_Text from " + T + " where Conversation_Id=@0", ChatId));
        Read(ChatId, Q("UserId"));
        string Rows0 = ChatRows(ChatId, "");
        return L("True", ChatId, Rows0, Title, "");
    }

    // QA conversation, part 2 of the asker's/expert's view (after AppServiceCustomerWait_A [2]):
    // [2] the messages from the first one sent through the Local route that this user had read,
    // [4] those not read yet. The first time an expert opens a question, the asker is told.
    List<string> LocalWaitQa()
    {
        string ChatId = Q("ChatId"), UserId = Q("UserId"), T = ConvTable(ChatId);
        if (T == null) return L("False", ChatId, "", "0", "");
        Token(UserId);
        var Cv = Row("select Customer_Id, Conversation_Text from " + T + " where Conversation_Id=@0", ChatId);
        string Seen = S(Scalar("select Get_Date from Chat_User where Chat_Id=@0 and User_Id=@1", ChatId, UserId));
        if (Read(ChatId, UserId) && UserId != "" && UserId != S(Cv["Customer_Id"]))
        {
            string Name = S(Scalar("select User0 from Users where User_Id=@0", UserId));
            PushTo(S(Cv["Customer_Id"]), QaPush(ChatId, "q", "QaUserAccept", Name, "An expert has accepted your question."));
        }
        long First = LocalFirst(ChatId);
        string Old = ChatRows(ChatId, "and Id>=" + First + " and Create_Date<=@1", Seen), New = ChatRows(ChatId, "and Id>=" + First + " and Create_Date>@1", Seen);
        return L("True", ChatId, Old, RowCount(New).ToString(), New);
    }

    List<string> LocalEnd()
    {
        Exec("update Chat_User set LeaveF='l' where Chat_Id=@0 and User_Id=@1", Q("ChatId"), Q("UserId"));
        return L("True", Q("ChatId"));
    }

    // ---- QA

    // A question, or the asker's follow-up. No AI answers here: a new question (without a photo)
    // whose text, trimmed and in any case, is that of an earlier question (open or archived) that
    // another user answered gets that answer at once, stored as a message of its writer ("True");
    // any other waits for an expert, and the experts are told.
    // Reply: [0] "True" or "Wait", [1] conversation id, [2] rows, [3] turn, [5] experts told ("" none), [8] the Key sent.
    List<string> CustomerEnter(bool Beg)
    {
        string Id = Beg ? NewId() : Q("ConversationId"), Asker = Q("CustomerId"), Key = Q("Key");
        if (Asker == "") return L("Login", Id, "", "c", "", "", "", "", Key);
        if (!Beg && ConvTable(Id) == null) return L("Close", Id, "", "c", "", "", "", "", Key);
        Token(Asker);
        string Text = Enc("Comment"), Image = Beg ? Q("ImageFile") : "", Photo = S(Scalar("select Settings_Image_1 from Users where User_Id=@0", Asker));
        if (Beg)
        {
            Exec("insert into Conversations (Conversation_Id, Customer_Id, Customer_Name, Create_Date, Comment_Date, Conversation_Text, Image_File, Comment_Count1) values (@0, @1, @2, @3, @3, @4, '', 1)",
                Id, Asker, Q("CustomerName"), Now(), Text);
            Exec("update Users set Count_Question=Count_Question+1 where User_Id=@0", Asker);
        }
        var A = Beg && Image == "" ? Answer(Text) : null;
        int Told = Post(Id, "q", Asker, Q("CustomerName"), Photo, NewId(), Text, Image, null, null, "", A == null);
        if (A != null)
        {
            Post(Id, "q", S(A["User_Id"]), S(A["User_Name"]), S(A["User_Photo"]), NewId(), S(A["Comment"]), S(A["Image_File"]), null, null, "", false);
            return L("True", Id, ChatRows(Id, ""), "c", "", "", "", "", Key);
        }
        return L("Wait", Id, ChatRows(Id, ""), "u", "", Told > 0 ? Told.ToString() : "", "", "", Key);
    }

    // The first answer by another user to the latest earlier question of the same text (null when none).
    Dictionary<string, object> Answer(string Text) =>
        Rows("select m.*, c.Conversation_Text from Chat_Message m join (select Conversation_Id, Customer_Id, Conversation_Text, Create_Date from Conversations union all select Conversation_Id, Customer_Id, Conversation_Text, Create_Date from Archive_Conversations) c on m.Chat_Id=c.Conversation_Id where m.User_Id<>c.Customer_Id and m.Flag<>'d' order by c.Create_Date desc, m.Id")
            .FirstOrDefault(r => string.Equals(S(r["Conversation_Text"]).Trim(), Text.Trim(), StringComparison.OrdinalIgnoreCase));

    // [2] the messages before the first one sent through the Local route (all when none),
    // [3] turn: "u" when the asker wrote last, [4] "End" when the conversation was removed.
    List<string> CustomerWait()
    {
        string Id = Q("ConversationId"), T = ConvTable(Id);
        if (T == null) return L("False", Id, "", "c", "");
        var Cv = Row("select Customer_Id, Flag, BlockF from " + T + " where Conversation_Id=@0", Id);
        string Last = S(Scalar("select User_Id from Chat_Message where Chat_Id=@0 order by Create_Date desc, Id desc limit 1", Id));
        string End = S(Cv["Flag"]) == "d" || S(Cv["BlockF"]) == "x" ? "End" : "";
        return L("True", Id, ChatRows(Id, "and Id<" + LocalFirst(Id)), Last == S(Cv["Customer_Id"]) ? "u" : "c", End);
    }

    // The asker wants a live expert: the experts are told again. [0] "m" when someone was told.
    List<string> CustomerRate()
    {
        string Id = Q("ConversationId"), T = ConvTable(Id);
        if (T == null) return L("False", Id);
        Exec("update " + T + " set Rating=@1 where Conversation_Id=@0", Id, Int(Q("DnleRating")));
        var Cv = Row("select Customer_Id, Customer_Name, Conversation_Text from " + T + " where Conversation_Id=@0", Id);
        int N = 0;
        foreach (string U in Experts(Id, S(Cv["Customer_Id"])))
            N += PushTo(U, QaPush(Id, "l", "", S(Cv["Customer_Name"]), S(Cv["Conversation_Text"])));
        return L(N > 0 ? "m" : "n", N.ToString());
    }

    // The asker's live session ended (left or timed out): the question moves to the archive,
    // where experts can still answer it.
    List<string> CustomerEnd()
    {
        string Id = Q("ConversationId");
        if (ConvTable(Id) == "Conversations")
        {
            Exec("insert into Archive_Conversations select * from Conversations where Conversation_Id=@0", Id);
            Exec("delete from Conversations where Conversation_Id=@0", Id);
        }
        return L("True", Id);
    }

    // ---- Messages, participants, pushes

    // Stores a message (not an empty one), updates its chat or conversation and the sender's
    // Chat_User row, and (unless Tell is false) tells the other participants. Returns how many were told.
    int Post(string ChatId, string AppF, string UserId, string UserName, string UserPhoto, string MessageId, string Text, string Image, double? Lat, double? Lon, string Note, bool Tell = true)
    {
        if (Text == "" && Image == "") return 0;
        string Date = Now(), T = ConvTable(ChatId);
        Exec("insert into Chat_Message (Message_Id, Chat_Id, User_Id, User_Name, User_Photo, Create_Date, Latitude, Longitude, Note, Image_File, Comment, AppF) values (@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)",
            MessageId, ChatId, UserId, UserName, UserPhoto, Date, Lat, Lon, Note, Image, Text, AppF);
        Exec("insert or ignore into Chat_User (Chat_Id, User_Id, Create_Date) values (@0, @1, @2)", ChatId, UserId, Date);
        Exec("update Chat_User set CommentF='c', LeaveF='', Get_Date=@2 where Chat_Id=@0 and User_Id=@1", ChatId, UserId, Date);
        string Images = "Image_File=case when @1='' then Image_File when Image_File='' then @1 else Image_File||','||@1 end";
        string Asker = "";
        if (T == null)
            Exec("update Chat set Update_Date=@2, Comment_Count=Comment_Count+1, " + Images + " where Chat_Id=@0", ChatId, Image, Date);
        else
        {
            Asker = S(Scalar("select Customer_Id from " + T + " where Conversation_Id=@0", ChatId));
            Exec("update " + T + " set Comment_Date=@2, " + Images + ", Comment_Count1=1+(select count(*) from Chat_Message where Chat_Id=@0 and User_Id<>Customer_Id) where Conversation_Id=@0", ChatId, Image, Date);
            if (UserId != Asker) StatusSet();
        }
        if (!Tell) return 0;
        string Body = Text != "" ? Text : "[Photo]";
        int N = 0;
        var To = Rows("select User_Id from Chat_User where Chat_Id=@0 and User_Id<>@1 and LeaveF<>'l'", ChatId, UserId).Select(r => S(r["User_Id"])).ToList();
        foreach (string U in To)
        {
            PushTo(U, T == null ? LocalPush(ChatId, UserName, Body) : QaPush(ChatId, U == Asker ? "q" : "l", "", UserName, Body));
            Event(U, ChatId, UserId, UserName, UserPhoto, MessageId, Body, "m", T == null ? "l" : "q");
            N++;
        }
        if (T != null && UserId == Asker && To.Count == 0)
            foreach (string U in Experts(ChatId, Asker))
                N += PushTo(U, QaPush(ChatId, "l", "", UserName, Body));
        return N;
    }

    // Experts for a question: those already in it, else every other user a push can reach.
    List<string> Experts(string ChatId, string Asker)
    {
        var In = Rows("select User_Id from Chat_User where Chat_Id=@0 and User_Id<>@1 and LeaveF<>'l'", ChatId, Asker);
        if (In.Count == 0) In = Rows("select User_Id from Users where User_Id<>@0 and FcmToken<>''", Asker);
        return In.Select(r => S(r["User_Id"])).ToList();
    }

    // Marks the chat read by the user (joining it if new; views counted once per user and message).
    // Returns true when the user was not in it before.
    bool Read(string ChatId, string UserId)
    {
        if (UserId == "") return false;
        string Seen = S(Scalar("select Get_Date from Chat_User where Chat_Id=@0 and User_Id=@1", ChatId, UserId));
        bool New = Row("select User_Id from Chat_User where Chat_Id=@0 and User_Id=@1", ChatId, UserId) == null;
        Exec("update Chat_Message set View_Count=View_Count+1 where Chat_Id=@0 and User_Id<>@1 and Create_Date>@2", ChatId, UserId, Seen);
        string Last = S(Scalar("select max(Create_Date) from Chat_Message where Chat_Id=@0", ChatId));
        if (New) Exec("insert into Chat_User (Chat_Id, User_Id, Create_Date, CommentF) values (@0, @1, @2, '')", ChatId, UserId, Now());
        Exec("update Chat_User set LeaveF='', Get_Date=@2 where Chat_Id=@0 and User_Id=@1", ChatId, UserId, Last == "" ? Now() : Last);
        return New;
    }

    // Messages in the app's chat row shape, oldest first: UserName, UserId, UserPhoto, MessageId,
    // date, latitude, longitude, Note, ImageFile, Text, HeartCount ("" for a QA row), ViewCount, Link, Flag.
    string ChatRows(string ChatId, string Where, string Arg = "")
    {
        var Sb = new StringBuilder();
        foreach (var R in Rows("select * from Chat_Message where Chat_Id=@0 " + Where + " order by Create_Date, Id", ChatId, Arg))
        {
            foreach (string C in new[] { "User_Name", "User_Id", "User_Photo", "Message_Id", "Create_Date", "Latitude", "Longitude", "Note", "Image_File", "Comment" })
                Sb.Append(Sql.Value(R[C], C.StartsWith("L") ? "double" : "string")).Append("[c]");
            Sb.Append(S(R["AppF"]) == "q" ? "" : S(R["Heart_Count"])).Append("[c]");
            foreach (string C in new[] { "View_Count", "Link", "Flag" }) Sb.Append(Program.Cell(R[C])).Append("[c]");
            Sb.Append("[r]");
        }
        return Sb.ToString();
    }

    static int RowCount(string Rows0) => (Rows0.Length - Rows0.Replace("[r]", "").Length) / 3;

    // Id of the first message sent through the Local route (long.MaxValue when none).
    long LocalFirst(string ChatId)
    {
        object V = Scalar("select min(Id) from Chat_Message where Chat_Id=@0 and AppF='l'", ChatId);
        return V is long L0 ? L0 : long.MaxValue;
    }

    string ConvTable(string Id)
    {
        if (Row("select Conversation_Id from Conversations where Conversation_Id=@0", Id) != null) return "Conversations";
        if (Row("select Conversation_Id from Archive_Conversations where Conversation_Id=@0", Id) != null) return "Archive_Conversations";
        return null;
    }

    // About page counter: questions answered, and answered questions per second since the first question.
    void StatusSet()
    {
        long Total = Long(Scalar("select (select count(*) from Conversations where Comment_Count1>1)+(select count(*) from Archive_Conversations where Comment_Count1>1)"));
        string First = S(Scalar("select min(d) from (select min(Create_Date) d from Conversations union all select min(Create_Date) from Archive_Conversations)"));
        double Seconds = DateTime.TryParse(First, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime F) ? (DateTime.UtcNow - F).TotalSeconds : 0;
        Exec("update Status set Cnt_Total=@0, Cnt_Rate=@1", Total, Seconds > 1 ? Math.Round(Total / Seconds, 6) : 0);
    }

    void Event(string ProfileId, string ChatId, string UserId, string UserName, string UserPhoto, string MessageId, string Comment, string EventF, string AppF) =>
        Exec("insert into Event (Profile_Id, Chat_Id, User_Id, User_Name, User_Photo, Message_Id, Create_Date, Comment, EventF, AppF) values (@0, @1, @2, @3, @4, @5, @6, @7, @8, @9)",
            ProfileId, ChatId, UserId, UserName, UserPhoto, MessageId, Now(), Comment, EventF, AppF);

    // The device token sent with a call belongs to that user only (the last one to use the device).
    void Token(string UserId)
    {
        string T = Q("FcmToken");
        if (UserId == "" || T == "") return;
        Exec("update Users set FcmToken='' where FcmToken=@0 and User_Id<>@1", T, UserId);
        Exec("update Users set FcmToken=@0 where User_Id=@1", T, UserId);
    }

    static string LocalPush(string ChatId, string Title, string Body) => Json(("AppF", "l"), ("ChatId", ChatId), ("AppF1", "l"), ("ConversationId", ""), ("Function", ""), ("Title", Title), ("Body", Body));

    static string QaPush(string Id, string AppF1, string Function, string Title, string Body) =>
        Json(("AppF", "q"), ("ChatId", Id), ("AppF1", AppF1), ("ConversationId", Id), ("Function", Function), ("Title", Title), ("Body", Body));

    static string Json(params (string, string)[] V) => JsonSerializer.Serialize(V.ToDictionary(v => v.Item1, v => v.Item2 ?? ""));

    int PushTo(string UserId, string Data)
    {
        string T = S(Scalar("select FcmToken from Users where User_Id=@0", UserId));
        if (T == "") return 0;
        // The notification is only queued in the Push table until GET /push/{token} takes it.
        // Firebase Cloud Messaging, by contrast, delivers the message to the device itself.
        Exec("insert into Push (FcmToken, Data) values (@0, @1)", T, Data);
        return 1;
    }

    public List<string> PushTake(string Token0)
    {
        lock (Gate)
        {
            var L0 = Rows("select Data from Push where FcmToken=@0 order by Id", Token0).Select(r => S(r["Data"])).ToList();
            Exec("delete from Push where FcmToken=@0", Token0);
            return L0;
        }
    }

    // ---- Places search: the places users saved (Users.Place_List) whose name holds the text.

    public List<object> PlaceSearch(string Text)
    {
        var Found = new List<object>();
        var Seen = new HashSet<string>();
        if (Text.Trim() == "") return Found;
        List<string> Lists;
        lock (Gate) Lists = Rows("select Place_List from Users where Place_List<>''").Select(r => S(r["Place_List"])).ToList();
        foreach (string List0 in Lists)
        {
            IEnumerable<XElement> Places;
            try { Places = XDocument.Parse(WebUtility.UrlDecode(List0)).Descendants("Place"); } catch (Exception) { continue; }
            foreach (var Pl in Places)
            {
                string Name = (string)Pl.Element("Name") ?? "";
                if ((string)Pl.Element("ViewcellF") == "m" || Name == "" || !Name.Contains(Text.Trim(), StringComparison.OrdinalIgnoreCase)) continue;
                // Each result has only name, formatted_address and geometry.location, and the
                // location is the midpoint of the saved place's range box. The real Google Places
                // text search instead answers from Google's own place data and gives more fields
                // per result.
                double Lat = (Program.Double((string)Pl.Element("RangeLatitudeMin")) + Program.Double((string)Pl.Element("RangeLatitudeMax"))) / 2;
                double Lng = (Program.Double((string)Pl.Element("RangeLongitudeMin")) + Program.Double((string)Pl.Element("RangeLongitudeMax"))) / 2;
                if (Seen.Add(Name + "|" + Lat + "|" + Lng))
                    Found.Add(new { name = Name, formatted_address = (string)Pl.Element("Text") ?? "", geometry = new { location = new { lat = Lat, lng = Lng } } });
            }
        }
        return Found;
    }

    // ---- Helpers

    string Q(string Name) => P.TryGetValue(Name, out var V) ? V.Raw ?? "" : "";
    string Enc(string Name) => P.TryGetValue(Name, out var V) ? V.Decoded ?? "" : "";
    static List<string> L(params string[] V) => V.ToList();
    static string S(object V) => V == null || V is DBNull ? "" : Convert.ToString(V, CultureInfo.InvariantCulture);
    static long Long(object V) => V == null || V is DBNull ? 0 : Convert.ToInt64(V, CultureInfo.InvariantCulture);
    static int Int(string V) => int.TryParse(V, NumberStyles.Integer, CultureInfo.InvariantCulture, out int I) ? I : 0;

    // UTC, increasing with every call, so message order follows the dates.
    string Now()
    {
        var T = DateTime.UtcNow;
        LastDate = T > LastDate ? T : LastDate.AddMilliseconds(1);
        return LastDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }

    string NewId()
    {
        const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        while (true)
        {
            string Id = string.Concat(Enumerable.Range(0, 8).Select(_ => Chars[Random.Shared.Next(Chars.Length)]));
            if (ConvTable(Id) == null && Row("select Chat_Id from Chat where Chat_Id=@0", Id) == null) return Id;
        }
    }

    // The app's own functions on the range index (Location.MiscLocalDistance*): feet, then a box
    // of half-sizes feet/364320 degrees of latitude and feet/365228.16/cos(lat) of longitude.
    static int FeetIndex(int Range) => Range switch { 0 => 50, 1 => 100, 2 => 500, 3 => 1320, 4 => 5280, 5 => 52800, 6 => 264000, 7 => 528000, _ => -1 };

    static (double Lat0, double Lat1, double Lon0, double Lon1) Box(double Lat, double Lon, int Feet)
    {
        double A = Feet / 364320.0, B = Feet / 365228.16 / Math.Cos(Lat * (Math.PI / 180.0));
        return (Lat - A, Lat + A, Lon - B, Lon + B);
    }

    SqliteCommand Command(string Text, object[] V)
    {
        var Cmd = Db.CreateCommand();
        Cmd.CommandText = Text;
        for (int i = 0; i < V.Length; i++) Cmd.Parameters.AddWithValue("@" + i, V[i] ?? DBNull.Value);
        return Cmd;
    }

    int Exec(string Text, params object[] V) { using var C = Command(Text, V); return C.ExecuteNonQuery(); }

    object Scalar(string Text, params object[] V) { using var C = Command(Text, V); return C.ExecuteScalar(); }

    Dictionary<string, object> Row(string Text, params object[] V) => Rows(Text, V).FirstOrDefault();

    List<Dictionary<string, object>> Rows(string Text, params object[] V)
    {
        using var C = Command(Text, V);
        using var R = C.ExecuteReader();
        var L0 = new List<Dictionary<string, object>>();
        while (R.Read())
        {
            var D = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < R.FieldCount; i++) D[R.GetName(i)] = R.GetValue(i);
            L0.Add(D);
        }
        return L0;
    }
}
