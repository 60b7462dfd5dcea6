/*
 * Drives the app as ann through its place, nearby and contact screens. Other users, notes, places
 * and contacts are seeded on the server through Web. Each test then checks two things: the screen
 * text returned by Act, On and Tap, and the rows the server stored, read back with Web.Select.
 * Each test begins with StartAs. The first test later starts the app again, so the saved places
 * have to come back after a login.
 */
using System.IO;
using LocalDevice;
using Xunit;

namespace Local.Tests
{
    public class PlaceTests : Jobs
    {
        /// <summary>
        /// Ann's point: the phone reports latitude 40.7128 after start (see StartTests), and both
        /// the Office place and the PlaceGet miss below use it.
        /// </summary>
        const double Lat = 40.7128, Lon = -74.0060;

        [Fact]
        public void PlacesAddedAtThePositionAndFromAMessageComeBackAfterLogin()
        {
            StartAs("ann");
            string Bob = Web.User(Url, "bob", 40.7130, -74.0055);
            Web.Chat(Url, Bob, "bob", "hello from bob", 40.7130, -74.0055);

            Act("tap", "search_black");
            On("tap", "[tap] Places");
            Act("tap", "+ Place");
            // OK with an empty name is refused with an alert, so the name must be typed before the
            // second OK saves the place.
            Assert.Contains("Missing Place name", Act("tap", "OK"));
            Act("type", "(Place name)", "Office");
            // The Range picker's entry "1" reads "Within 100 feet" and "3" reads "Within 0.25
            // miles", as the search test below shows.
            Act("pick", "Range", "2");
            Act("tap", "OK");

            Act("tap", "message_black");
            On("tap", "[tap] Nearby");
            // Tapping the note opens its actions, and Save to places leads to the same name and
            // Range form as + Place.
            On("tap", "[label] hello from bob");
            On("tap", "[action] Save to places");
            Act("type", "(Place name)", "Corner");
            Act("pick", "Range", "1");
            Act("tap", "OK");

            Act("tap", "search_black");
            string S = On("tap", "[tap] Places");
            // Corner was added second yet must be listed above Office. The pipes around each name
            // keep a match to the name's own cell.
            Assert.True(S.IndexOf("| Corner |") < S.IndexOf("| Office |"));

            // The clear image asks before removing, and the prompt names Corner, the top row.
            On("tap", "[tap] clear_black_96.png");
            Assert.Contains("Remove Corner?", Act("show"));
            S = Act("answer Yes");
            Assert.DoesNotContain("| Corner |", S);

            // Another phone: the list comes from the server.
            Start();
            // Start() without the earlier data shows the login page (see StartTests), so ann must
            // log in before her places can be listed.
            Act("type", "(Username)", "ann");
            Act("type", "(Password)", "pw");
            Act("tap", "Login");
            Act("tap", "search_black");
            On("tap", "[tap] Places");
            // The list arrives asynchronously, so the screen is polled until Office shows; Corner
            // must stay gone because its removal reached the server.
            S = Until(() => Act("show"), x => x.Contains("| Office |"));
            Assert.Contains("| Office |", S);
            Assert.DoesNotContain("| Corner |", S);
        }

        [Fact]
        public void PlaceNotesOpenWithBackToThePlaces()
        {
            StartAs("ann");
            string Bob = Web.User(Url, "bob", 40.7130, -74.0055), Far = Web.User(Url, "far", 41.5, -73.0);
            // Office has range 2 and is centred on Lat/Lon. Bob's note falls inside it; far's
            // note, about a degree away on both axes, does not.
            Web.Places(Url, UserId, ("Office", Lat, Lon, 2));
            Web.Chat(Url, Bob, "bob", "inside the office", 40.7130, -74.0055);
            Web.Chat(Url, Far, "far", "far away", 41.5, -73.0);

            Act("tap", "search_black");
            On("tap", "[tap] Places");
            // Tapping the row opens NotePage with only the notes inside Office.
            string S = Act("tap", "[tap] circle_gray_36.png | Office");
            Assert.Contains("== NotePage", S);
            Assert.Contains("[row] Office", S);
            Assert.Contains("inside the office", S);
            // 156 feet is the distance from Lat/Lon to bob's note: 0.0002° of latitude is about 22
            // m and 0.0005° of longitude about 42 m here, together about 48 m.
            Assert.Contains("[label] Office, 156 feet away", S);
            Assert.DoesNotContain("far away", S);
            Assert.Contains("[tap] back_black_96.png", S);

            // Back from the notes returns to PlacePage, not to the main page.
            Assert.Contains("== PlacePage", On("tap", "[tap] back_black_96.png"));

            // The selected place gets a public message: the people in its box; Back leads to the places.
            On("tap", "[tap] circle_gray_36.png");
            // With the place selected, Message opens a public message addressed to it.
            S = On("tap", "[tap] Message");
            Assert.Contains("Public message to Office", S);
            Assert.Contains("[tap] back_black_96.png", S);
            Act("type", "Tap to send", "to the office");
            Act("tap", "send_black");
            // Public place messages are stored with Location_ContactF 'p'. Joining Chat_User and
            // leaving out the sender must give bob alone, so far, outside Office, receives
            // nothing.
            Assert.Equal(new[] { Bob }, Web.Select(Url, "select b.User_Id from Chat a join Chat_User b on a.Chat_Id=b.Chat_Id where a.Location_ContactF='p' and b.User_Id<>a.User_Id", "User_Id"));
            Assert.Contains("== PlacePage", On("tap", "[tap] back_black_96.png"));
        }

        [Fact]
        public void PlaceSearchFindsSavedPlacesAndSavesOne()
        {
            StartAs("ann");
            // The place belongs to bob, so the search must find places saved by other users. Pizza
            // Corner is at 40.7500,-73.9900 with range 1.
            Web.Places(Url, Web.User(Url, "bob", 40.7130, -74.0055), ("Pizza Corner", 40.7500, -73.9900, 1));

            Act("tap", "search_black");
            On("tap", "[tap] Places");
            On("tap", "[tap] Search");
            // "sushi" matches nothing. The next search types into the same entry.
            Assert.Equal(0, Rows(Act("type", "(Search places)", "sushi")));
            // The lowercase "pizza" finds "Pizza Corner", so the match ignores case.
            string S = Act("type", "[entry]", "pizza");
            Assert.Contains("[row] Pizza Corner | Within 100 feet", S);

            // Choosing a result fills the name entry, and ann saves it with range 3 instead of
            // bob's 1.
            Assert.Contains("[entry] Pizza Corner", On("row", "[row] Pizza Corner | Within 100 feet"));
            Act("pick", "Range", "3");
            Assert.Contains("| Pizza Corner | Within 0.25 miles |", Act("tap", "OK"));
            // PlaceGet returns the name of a saved place covering the point: 40.7501,-73.9901 is
            // about 11 m north and 8 m west of Pizza Corner, well within 0.25 miles.
            Assert.Equal("Pizza Corner", Phone.Run(() => App.PlacePage0.PlaceGet(40.7501, -73.9901).Result));
            // Lat/Lon lies about 4 km from Pizza Corner (0.0372° of latitude alone is about 4.1
            // km), and the empty string means no place covers it.
            Assert.Equal("", Phone.Run(() => App.PlacePage0.PlaceGet(Lat, Lon).Result));
        }

        [Fact]
        public void NearbyPeopleAndContactsAddedByNameAndFromAProfile()
        {
            StartAs("ann");
            Web.User(Url, "bob", 40.7130, -74.0055);
            Web.User(Url, "carl", 40.7135, -74.0050);
            // far, at 41.5,-73.0, is over 100 km from ann and must never be listed as nearby.
            Web.User(Url, "far", 41.5, -73.0);
            // The nearby range reaches the nearest public note, at bob's.
            Web.Chat(Url, Web.User(Url, "dan", 40.7140, -74.0060), "dan", "hi", 40.7130, -74.0055);

            Act("tap", "search_black");
            // Nearby people load asynchronously, so the screen is polled until bob shows before
            // the others are checked.
            string S = Until(() => Act("show"), x => x.Contains("[tap] bob"));
            Assert.Contains("[tap] bob", S);
            Assert.Contains("[tap] carl", S);
            Assert.DoesNotContain("far", S);

            On("tap", "[tap] Contacts");
            Act("tap", "+ Contact");
            Act("type", "(User name)", "zed");
            // An unknown user name gives an alert that must be dismissed before the next +
            // Contact.
            Assert.Contains("zed not found", Act("tap", "OK"));
            Act("answer OK");
            Act("tap", "+ Contact");
            Act("type", "(User name)", "carl");
            Assert.Contains("[tap] carl", Act("tap", "OK"));

            On("tap", "[tap] Nearby");
            Until(() => Act("show"), x => x.Contains("[tap] bob"));
            Assert.Contains("== ProfilePage", On("tap", "[tap] bob"));
            // Adding from bob's profile is the second route; afterwards Contacts lists him
            // together with carl.
            On("tap", "[tap] + Contact");
            On("tap", "[tap] back_black_96.png");
            S = On("tap", "[tap] Contacts");
            Assert.Contains("[tap] bob", S);
            Assert.Contains("[tap] carl", S);

            // The first clear image belongs to bob's row, so only bob is removed.
            On("tap", "[tap] clear_black_96.png");
            S = Act("answer Yes");
            Assert.DoesNotContain("[tap] bob", S);
            Assert.Contains("[tap] carl", S);
            // The contact list is stored URL-encoded in Users.Contact_List; once decoded, only
            // carl's Name element remains.
            string Stored = System.Net.WebUtility.UrlDecode(Web.Select(Url, "select Contact_List from Users where User0='ann'", "Contact_List")[0]);
            Assert.Contains("<Name>carl</Name>", Stored);
            Assert.DoesNotContain("<Name>bob</Name>", Stored);
        }

        [Fact]
        public void SelectedContactsGroupMessageAndVideo()
        {
            StartAs("ann");
            string Bob = Web.User(Url, "bob", 40.7130, -74.0055), Carl = Web.User(Url, "carl", 40.7135, -74.0050);
            // Both users are already ann's contacts, so the list shows them without + Contact.
            Web.Contacts(Url, UserId, ("bob", Bob), ("carl", Carl));

            Act("tap", "search_black");
            // Group is absent until contacts are selected. The two taps on the select image leave
            // both bob and carl selected, as the group made from them shows.
            Assert.DoesNotContain("[tap] Group", On("tap", "[tap] Contacts"));
            On("tap", "[tap] circle_gray_36.png");
            On("tap", "[tap] circle_gray_36.png");
            string S = On("tap", "[tap] Group");
            Assert.Contains("[tap] bob, carl", S);
            // Once the group is made, Group is hidden again.
            Assert.DoesNotContain("[tap] Group", S);

            // The group row's select image is the line after the row's.
            Act("tap " + (Screen.Num(S, "| bob, carl |") + 1));
            // Video with no video app on the phone only shows an alert.
            Assert.Contains(" is not installed", On("tap", "[tap] Video"));
            Act("answer OK");
            Assert.Contains("[label] bob, carl", On("tap", "[tap] Message"));
            Act("type", "Tap to send", "hi both");
            Act("tap", "send_black");
            // The group message is stored with Location_ContactF 'c' and the members' ids joined
            // by a comma, bob first.
            Assert.Equal(new[] { Bob + "," + Carl }, Web.Select(Url, "select Contact_User_Id from Chat where Location_ContactF='c'", "Contact_User_Id"));
        }

        [Fact]
        public void InvitationsFromTheAddressBook()
        {
            string Data = StartAs("ann");
            // Three semicolon-separated address-book entries: Dora has a phone and an e-mail, Ed
            // has only an e-mail, and Fay has neither.
            File.WriteAllText(Path.Combine(Data, "contacts.txt"), "Dora Diaz;555-0101;dora@example.com\nEd Evans;;ed@example.com\nFay;;\n");

            Act("tap", "search_black");
            On("tap", "[tap] Contacts");
            Assert.Equal(4, Rows(On("tap", "[tap] Invite")));

            // Dora has a phone number, so her invitation goes by SMS even though she has an
            // e-mail, and her row then reads Invited.
            Assert.Contains("Send Dora Diaz an invitation?", Act("row", "Dora Diaz"));
            string S = Act("answer Yes");
            Assert.Contains("[sms] to 555-0101: ann invites you", S);
            Assert.Contains("[label] Invited", S);

            Act("row", "Ed Evans");
            // Ed has no phone, so his invitation goes by e-mail.
            Assert.Contains("[email] to ed@example.com", Act("answer Yes"));

            // No phone and no e-mail: nothing to send.
            Assert.DoesNotContain("[alert]", Act("row", "Fay"));

            // With the contact permission revoked, Invite leads to PermissionPage. After granting
            // it and pressing Next, the list has the same four rows as before.
            Act("revoke contact");
            Assert.Contains("== PermissionPage", On("tap", "[tap] Invite"));
            Act("grant contact");
            On("tap", "[tap] Contacts");
            Assert.Equal(4, Rows(On("tap", "[button] Next")));
        }
    }
}
