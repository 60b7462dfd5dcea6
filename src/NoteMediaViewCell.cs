/*
 * Shows a note's images as up to eight framed tiles in ImageWrapLayout, with a label of user name
 * and location. The constructor builds all eight tiles once, at random sizes and offsets. Each
 * binding change reuses them: it sets the image sources and hides the tiles beyond the note's file
 * count. A tap saves the note and moves the app to the main page for the note's chat.
 */
using System;
using Xamarin.Forms;

namespace Local
{
	public partial class NoteMediaViewCell : ViewCell
	{
		int Height0 = 0;
		int Left0 = 0;
		int Width0 = 0;

		string ImageFile = null;

		/// <summary>
		/// The same index Num in these arrays and in ImageWrapLayout.Children refers to one tile,
		/// because the constructor adds the tiles in order.
		/// </summary>
		StackLayout[] StackLayoutA = new StackLayout[8];
		Frame[] FrameA = new Frame[8];
		Image[] ImageA = new Image[8];

		public NoteMediaViewCell()
		{
			InitializeComponent();

			for (int Num = 0; Num < 8; Num++)
			{
				// Next(48, 192) gives 48 to 191, and Left0 is 0 to 23. Equal left and negative
				// right margins shift a tile right without changing its width.
				Height0 = App.NotePage0.Rnd.Next(48, 192);
				Width0 = App.NotePage0.Rnd.Next(48, 192);
				Left0 = App.NotePage0.Rnd.Next(0, 24);

				StackLayoutA[Num] = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(Left0 * 1, 0, -Left0 * 1, 8)
				};

				FrameA[Num] = new Frame
				{
					Padding = new Thickness(0),
					HasShadow = false,
					CornerRadius = 12,
					BackgroundColor = Color.White,
					IsClippedToBounds = true,
					Margin = new Thickness(Left0 * 1, 0, -Left0 * 1, 8),
					BorderColor = Color.Transparent
				};

				ImageA[Num] = new Image
				{
					HeightRequest = Height0 * 1,
					WidthRequest = Width0 * 1,
					Aspect = Aspect.AspectFill
				};

				FrameA[Num].Content = ImageA[Num];
				StackLayoutA[Num].Children.Add(FrameA[Num]);
				ImageWrapLayout.Children.Add(StackLayoutA[Num]);
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			Note Note0 = (Note)BindingContext;
			if (Note0 == null) return;

			if (Note0.ShowMediaF && Note0.ImageFile != null && Note0.ImageFile.Count > 0)
			{
				// Sources reload only when the cell has none yet or the first file differs from
				// the cached ImageFile, so a recycled cell that shows the same note skips the
				// reload.
				if (ImageA[0].Source == null || ImageFile != (string)Note0.ImageFile[0])
				{
					ImageFile = (string)Note0.ImageFile[0];

					// A single image gets a fixed 256 by 256 tile; otherwise the random size from
					// the constructor stays.
					if (Note0.ImageFile.Count == 1)
					{
						ImageA[0].HeightRequest = 256;
						ImageA[0].WidthRequest = 256;
					}

					for (int Num = 0; Num < 8; Num++)
					{
						if (Num < Note0.ImageFile.Count)
						{
							// The URL points at the small variant by replacing "_Large" in the
							// stored file name with "_Small".
							ImageA[Num].Source = Constants.UrlAwsFile + "/" + Note0.ImageFile[Num].ToString().Replace("_Large", "_Small");
							ImageWrapLayout.Children[Num].IsVisible = true;
						}
						else
						{
							ImageWrapLayout.Children[Num].IsVisible = false;
						}
					}
				}

				ImageWrapLayout.IsVisible = true;
			}
			else
			{
				ImageWrapLayout.IsVisible = false;
			};

			NoteLabel.Text = Note0.UserName + ", " + Note0.Location;
		}

		private async void NoteListViewTapped(object Sender, EventArgs Args)
		{
			Note Note0 = (Note)((StackLayout)Sender).Parent.BindingContext;

			string ChatId = Note0.ChatId;

			if (ChatId != null && ChatId != "")
			{
				App.BackF = "0";

				App.NotePage0.NoteListSave(Note0);

				App.Menu0.Detail = App.MainCarousel0;
				App.MainCarousel0.CurrentPage = App.MainPage0;

				App.MainPage0.AppSet("l", "", "");
				App.MainPage0.ContactSet("l", "", "", "", 0, 0, 0, Note0.Note0);
				await App.MainPage0.LocalCustomerWait(ChatId, "o");
			}
		}
	}
}
