/*
 * Drives the shared chrome of a page: it keeps references to the header, tab and list views passed
 * to the constructor and switches them between states. OnAppearing sets the menu and back buttons,
 * restores the title, and on the first qualifying visit adds a blur layer and pulls the list under
 * the header. ItemAppearing counts consecutive list steps in one direction and calls TitleSet to
 * slide the title bars away ("o") or back ("t"). TabSet marks one of three tabs as active and
 * pauses that scroll tracking through the ItemAppearingF flags and Delay. ListAddImage1 hands out
 * shape and colour image names in a rotation shared by every instance.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Local.Helpers;
using Lib;

//頁面執行時 使用之物件

//分頁頁面外觀設定 Tab

namespace Local
{
	public class PageLib
	{
		/// <summary>
		/// Set once the blur layer has been added, so the margin changes below are applied only
		/// once per instance.
		/// </summary>
		public bool OnAppearingF;
		/// <summary>
		/// Starts at -1 so that the first index seen (0 or more) counts as a forward step.
		/// </summary>
		public int ItemAppearingIndex = -1;
		/// <summary>
		/// Signed run length: positive counts forward steps and negative counts backward steps
		/// since the last reversal or state switch.
		/// </summary>
		public int ItemAppearingDir = 0;
		public string ItemAppearingF = "f";
		public string ItemAppearingF1 = "f";
		public StackLayout BackStackLayout;
		public StackLayout CloseStackLayout;
		public StackLayout MenuStackLayout;
		public StackLayout BlurStackLayout;
		public StackLayout StackLayout0;
		public StackLayout StackLayout1;
		public StackLayout StackLayout2;
		public string TabSetF = "";
		public string TabTitleF = "t";
		public int StackLayout0Y;
		public int StackLayout1Y;
		public int StackLayout2Y;
		public Grid PageGrid;
		public Grid TabbarGrid;
		public Grid TabGrid;
		public ListView ListListView;
		public Label TabLabel0, TabLabel1, TabLabel2;
		public BoxView TabBoxView0, TabBoxView1, TabBoxView2;
		/// <summary>
		/// Static, so the image rotation continues across all pages rather than restarting for each
		/// one.
		/// </summary>
		static int ColorI;
		static int ShapeI;

		public PageLib(Grid PageGrid, ListView ListListView, StackLayout MenuStackLayout, StackLayout CloseStackLayout, StackLayout BackStackLayout,
				StackLayout BlurStackLayout,
				Grid TabGrid, Grid TabbarGrid, Label TabLabel0, BoxView TabBoxView0, Label TabLabel1, BoxView TabBoxView1, Label TabLabel2, BoxView TabBoxView2,
				StackLayout StackLayout0, int StackLayout0Y, StackLayout StackLayout1, int StackLayout1Y, StackLayout StackLayout2, int StackLayout2Y)
		{
			this.ListListView = ListListView;

			this.BackStackLayout = BackStackLayout;
			this.CloseStackLayout = CloseStackLayout;
			this.MenuStackLayout = MenuStackLayout;
			this.BlurStackLayout = BlurStackLayout;
			this.PageGrid = PageGrid;
			this.TabbarGrid = TabbarGrid;
			this.TabGrid = TabGrid;
			this.TabLabel0 = TabLabel0;
			this.TabBoxView0 = TabBoxView0;
			this.TabLabel1 = TabLabel1;
			this.TabBoxView1 = TabBoxView1;
			this.TabLabel2 = TabLabel2;
			this.TabBoxView2 = TabBoxView2;

			this.StackLayout0 = StackLayout0;
			this.StackLayout1 = StackLayout1;
			this.StackLayout2 = StackLayout2;
			this.StackLayout0Y = StackLayout0Y;
			this.StackLayout1Y = StackLayout1Y;
			this.StackLayout2Y = StackLayout2Y;

		}


		public void OnAppearing() {
			BackSet();
			TitleSet("t");
			if (!OnAppearingF)
			{
				// The blur setup runs only when App.SettingsA[0,3] is non-empty; otherwise
				// OnAppearingF stays false and the setup is tried again on every appearance.
				if((string)App.SettingsA[0,3]!="") { 
					OnAppearingF = true;
					AppLib.BlurStackLayoutAdd(BlurStackLayout, (int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab, (string)App.SettingsA[21,3]);
					// Negative top margins pull the blur up by App.Top and the list up by the full
					// header height, so rows scroll beneath the header.
					BlurStackLayout.Margin = new Thickness(0, -1 * App.Top, 0, 0);
					ListListView.Margin = new Thickness(4, -1 * ((int)App.Top + App.HeightTitleNavbar + App.HeightTitleTab), 16, 0);
				}
			}
		}

		public void ItemAppearing(int Index, int Max)
		{
			// Repeated events for the same index are ignored so they do not inflate the run.
			if (Index == ItemAppearingIndex) return;
			if (ItemAppearingF1 == "t") return;
			// The first event after a pause request starts a three-second window, during which the
			// line above rejects every event.
			if (ItemAppearingF == "t") { Delay(3000); return; }

			// Example with Max 3 and a previous index of 4: indices 5, 6 and 7 give runs of 1, 2
			// and 3, so the title hides and the run resets to 0. A reversal resets the run to zero
			// before counting.
			if (Index > ItemAppearingIndex) { if (ItemAppearingDir < 0) ItemAppearingDir = 0; ItemAppearingDir++; }
			else { if (ItemAppearingDir > 0) ItemAppearingDir = 0; ItemAppearingDir--; }

			if (ItemAppearingDir >= Max)
			{
				if (TabTitleF != "o") TitleSet("o");
				ItemAppearingDir = 0;
			}
			if (ItemAppearingDir <= -Max)
			{
				if (TabTitleF != "t") TitleSet("t");
				ItemAppearingDir = 0;
			}

			ItemAppearingIndex = Index;
		}

		/// <summary>
		/// Fire-and-forget: the caller does not wait, and both flags return to "f" only after the
		/// delay ends.
		/// </summary>
		async void Delay(int Delay) { ItemAppearingF1 = "t";await Task.Delay(Delay); ItemAppearingF = "f"; ItemAppearingF1 = "f"; }

		/// <summary>
		/// Animations run only on a real transition from the opposite state. Because TabTitleF
		/// starts as "t", calling TitleSet("t") first does nothing visible. The 100 ms slides are
		/// not awaited.
		/// </summary>
		public void TitleSet(string TabTitleF0)
		{
			// TabTitle
			// t ==> Title
			// o ==> Pop
			switch (TabTitleF0)
			{
				case "t":
					if (TabTitleF == "o")
					{
						if (TabbarGrid != null) App.Tabbar(true, TabbarGrid);

						if (StackLayout0 != null) StackLayout0.TranslateTo(0, 0, 100);
						if (StackLayout1 != null) StackLayout1.TranslateTo(0, 0, 100);
						if (StackLayout2 != null) StackLayout2.TranslateTo(0, 0, 100);
					}
					break;

				case "o":
					if (TabTitleF == "t")
					{
						// Each layout slides up by its own stored Y offset and slides back to 0
						// when the title returns.
						if (StackLayout0 != null) StackLayout0.TranslateTo(0, -StackLayout0Y, 100);
						if (StackLayout1 != null) StackLayout1.TranslateTo(0, -StackLayout1Y, 100);
						if (StackLayout2 != null) StackLayout2.TranslateTo(0, -StackLayout2Y, 100);
						if (TabbarGrid != null) App.Tabbar(false, TabbarGrid);
					}
					break;
			}
			TabTitleF = TabTitleF0;
		}

		/// <summary>
		/// App.BackF "0" shows the menu button; any other value shows the close and back buttons
		/// instead.
		/// </summary>
		public void BackSet() {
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

		public void TabSet(string F)
		{
			TabSetF = F;
			Color TabFalse = Color.FromHex("#c0c0c0");
			Color TabTrue = Color.FromHex("#000000");
			Color TabFalseB = Color.FromHex("#e8e8e8");
			Color TabTrueB = Color.FromHex("#000000");

			// Adding a new tab's items fires ItemAppearing, so tracking is paused and the title is
			// restored first.
			ItemAppearingF = "t";
			ItemAppearingDir = 0;
			TitleSet("t");

			// All tabs are first reset to inactive grey; an F other than "0", "1" or "2" leaves
			// every tab inactive.
			if (TabLabel0 != null) TabLabel0.TextColor = TabFalse;
			if (TabLabel1 != null) TabLabel1.TextColor = TabFalse;
			if (TabLabel2 != null) TabLabel2.TextColor = TabFalse;
			if (TabBoxView0 != null) TabBoxView0.BackgroundColor = TabFalseB;
			if (TabBoxView1 != null) TabBoxView1.BackgroundColor = TabFalseB;
			if (TabBoxView2 != null) TabBoxView2.BackgroundColor = TabFalseB;

			switch (F)
			{
				case "0": TabLabel0.TextColor = TabTrue; TabBoxView0.BackgroundColor = TabTrueB; return;
				case "1": TabLabel1.TextColor = TabTrue; TabBoxView1.BackgroundColor = TabTrueB; return;
				case "2": TabLabel2.TextColor = TabTrue; TabBoxView2.BackgroundColor = TabTrueB; return;
			}
		}

		/// <summary>
		/// Only false has an effect: it stops the refresh indicator. True does nothing.
		/// </summary>
		public void ListRefresh(bool OnOffF)
		{ if (!OnOffF) { if (ListListView != null) ListListView.IsRefreshing = false; } }
		
		/// <summary>
		/// Returns the image file name and the second ShapeA column. For example, with both
		/// counters at 0 the name is ShapeA[0,0] + "_" + ColorA[0,0] + "_36.png". Each counter then
		/// advances through Lib.Lib.IntInc, using App.ColorAZ - 1 and App.ShapeAZ - 1 as the upper
		/// index.
		/// </summary>
		public static string[] ListAddImage1()
		{
			string[] B = new string[2];
			B[0] = App.ShapeA[ShapeI, 0] + "_" + App.ColorA[ColorI, 0] + "_36.png";
			B[1] = App.ShapeA[ShapeI, 1];
			ColorI =Lib.Lib.IntInc(ColorI, App.ColorAZ - 1);
			ShapeI = Lib.Lib.IntInc(ShapeI, App.ShapeAZ - 1);
			return B;
		}




	}
}
