/*
 * Loads a profile's event feed into a ListView. ListGet highlights tab "1", sends SQL text and a
 * field list to a REST service, and parses the delimited reply through ListGet1 into Event rows
 * built by ListAdd. List1 collects the rows during parsing, and a copy of it, List, becomes the
 * view's source. ListAddImage gives every row from the same user name the same avatar image and
 * text colour.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Local.Helpers;
using RestService;

////////
//個人頁面
////////
//讀取資料	//ListGet

namespace Local
{
	//個人頁面
	public class ProfileLib
	{
		public string ListF;
		PageLib PageLib0 = null;
		ListView ListListView = null;
		public ObservableCollection<Event> List = new ObservableCollection<Event>();
		public ObservableCollection<Event> List1 = new ObservableCollection<Event>();

		public ProfileLib(PageLib PageLib0,ListView ListListView)
		{
			this.PageLib0 = PageLib0;
			this.ListListView = ListListView;
			ListListView.HasUnevenRows = true;
		}

		public void ListClear()
		{
			List1.Clear();
		}

		void ListRefresh(bool OnOffF)
		{ if (!OnOffF) ListListView.IsRefreshing = false; }

		public async void ListGet()
		{
			string Data="";
			var restService = new RestService.RestService(Constants.UrlRest);
			string Field;
			ListF = "1"; ListRefresh(true); PageLib0.TabSet(ListF);
			Data =
@"
select top 200
a.Chat_Id,a.User_Id,a.User_Name,a.User_Photo,a.Message_Id,a.Create_Date,a.Comment,a.EventF,a.AppF
from Event a
where a.Profile_Id='{0}'
order by Create_Date desc
";
			// Pipe-separated name|type pairs, in the same order as the select columns.
			Field = "Chat_Id|string|User_Id|string|User_Name|string|User_Photo|string|Message_Id|string|Create_Date|datetime|Comment|string|EventF|string|AppF|string";

			var A = await restService.Get("AppServiceGet_A",
						 "Key=" + App.KeyMethod
						 + "&Query=" + string.Format(Data, (App.UserId + "").Replace("'", "''"))
						 + "&Data=" + Field
						 + "&F="
						);
			// Cleared even when the call fails, so old staging rows never mix with new ones.
			ListClear();
			// A[0] equal to "Error" signals failure, and A[1] carries the row data.
			if (A != null && A.Count != 0 && A[0] != "Error")
			{
				ListGet1(A[1]);
				List = new ObservableCollection<Event>(List1);
				ListListView.ItemsSource = List;
			}
			ListRefresh(false);
		}

		public void ListGet1(string Data)
		{
			DateTime CreateDate = new DateTime();
			string[] B;

			// Rows are split on "[r]" and columns on "[c]". Indexes follow the select order: 0
			// Chat_Id, 1 User_Id, 2 User_Name, 3 User_Photo, 4 Message_Id, 5 Create_Date, 6
			// Comment, 7 EventF, 8 AppF.
			foreach (string A0 in Data.Split(new[] { "[r]" }, StringSplitOptions.None))
			{
				if (A0.Length != 0)
				{
					B = A0.Split(new[] { "[c]" }, StringSplitOptions.None);
					CreateDate = Lib.Lib.ConvertDateTimeString(B[5]);

					// A row is kept only when BlockListChk returns true for its user id.
					if (App.MainPage0.BlockListChk(B[1]))
						ListAdd(B[8], B[0], B[1], B[2], "", B[3], B[4], B[6], CreateDate, B[7]);
				}
			}
		}

		public void ListAdd(string AppF, string ChatId, string UserId, string UserName, string UserInitial, string UserPhoto, string MessageId, string Text, DateTime CreateDate, string EventF)
		{
			string CreateDateS = "";
            string [] A = new string[2];

			// Rows without a user name are dropped, which also protects the Substring call below.
			if (UserName == null || UserName == "") return;
			CreateDate = Lib.Lib.DateTimeLocalUtc(CreateDate);
			A = ListAddImage(UserName);
			// For example, "maria" gives the initial "M".
			if (UserInitial is null || UserInitial=="") UserInitial = UserName.Substring(0, 1).ToUpper();
			CreateDateS = Lib.StrDateTime.Get(CreateDate);

			// The first row is a spacer with ViewcellF "m" whose margin equals the navbar and tab
			// height. This offsets the negative list margin set in PageLib.OnAppearing.
			if (List1.Count == 0)
				List1.Add(new Event { ViewcellF = "m", Margin = App.HeightTitleNavbar + App.HeightTitleTab, Text = "" });

			// Pauses PageLib's scroll tracking while rows are being added.
			PageLib0.ItemAppearingF = "t";
			List1.Add(new Event
			{
				AppF = AppF, ChatId = ChatId, UserId = UserId, UserName = UserName,UserInitial=UserInitial, UserPhoto = UserPhoto, MessageId = MessageId, Text = Text,
				UserImage = A[0], UserTextcolor = A[1], CreateDate = CreateDate, CreateDateS = CreateDateS, ViewcellF = "n",EventF=EventF
			});
		}

		/// <summary>
		/// Searches rows already staged for the same user name. A new name takes the next pair from
		/// the shared rotation.
		/// </summary>
		public string[] ListAddImage(string User)
		{
			string[] A = new string[2];

			if (List1 != null)
			{
				foreach (Event A1 in List1)
				{
					if (A1.UserName == User)
					{
						A[0]= A1.UserImage;
						A[1]= A1.UserTextcolor;
						return A;
					}
				}
			}
			A = PageLib.ListAddImage1();
			return A ;
		}

		
	}

	/// <summary>
	/// One row in the feed: ViewcellF is "m" for the leading spacer and "n" for an event.
	/// </summary>
	public class Event
	{
		public int Margin { get; set; }
		public string AppF { get; set; }
		public string ChatId { get; set; }
		public string CreateDateS { get; set; }
		public string EventF { get; set; }
		public string MessageId { get; set; }
		public string Text { get; set; }
		public string UserId { get; set; }
		public string UserImage { get; set; }
		public string UserName { get; set; }
		public string UserPhoto { get; set; }
		public string UserTextcolor { get; set; }
		public string UserInitial { get; set; }
		public string ViewcellF { get; set; }
		public DateTime CreateDate { get; set; }
	}
}
