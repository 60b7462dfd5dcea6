/*
 * Shows one note in a list: the author's photo or initial, the name, the text, a confirmed row, up
 * to eight images and a comment count. The constructor builds eight reusable image tiles. Each
 * binding change sets every part from the note and sizes the images from their file dimensions.
 * The tap handlers read the note from the binding context of the tapped view's parent. They then
 * open the author's profile or the note's chat, or, for one account, reply to a new note.
 */
using Lib;
using System;
using Xamarin.Forms;

namespace Local
{
	public partial class NoteViewCell : ViewCell
	{
		string ImageFile = null;

		StackLayout[] StackLayoutA = new StackLayout[8];
		Frame[] FrameA = new Frame[8];
		Image[] ImageA = new Image[8];

		public NoteViewCell()
		{
			InitializeComponent();

			for (int Num = 0; Num < 8; Num++)
			{
				StackLayoutA[Num] = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 0, 0 * 1, 8)
				};

				FrameA[Num] = new Frame
				{
					Padding = new Thickness(0),
					HasShadow = false,
					CornerRadius = 12,
					BackgroundColor = Color.White,
					IsClippedToBounds = true,
					Margin = new Thickness(0, 0, 0, 8),
					BorderColor = Color.Transparent
				};

				ImageA[Num] = new Image
				{
					Aspect = Aspect.AspectFit
				};

				FrameA[Num].Content = ImageA[Num];
				StackLayoutA[Num].Children.Add(FrameA[Num]);
				ImageWrapLayout.Children.Add(StackLayoutA[Num]);
			}
		}

		protected override void OnBindingContextChanged()
		{
			double Width0 = 0, Height0 = 0;

			base.OnBindingContextChanged();

			Note Note0 = (Note)BindingContext;
			if (Note0 == null) return;

			NewImage.Source = Note0.NewImage;

			if (Note0.UserPhoto != null && Note0.UserPhoto != "")
			{
				UserImage.IsVisible = false;
				UserInitial.IsVisible = false;
				UserPhotoStackLayout.IsVisible = true;
				UserPhotoImage.Source = Constants.UrlAwsSettings + "/" + Note0.UserPhoto.ToString().Replace("_Large", "_Small");
			}
			else
			{
				UserImage.IsVisible = true;
				UserInitial.IsVisible = true;
				UserPhotoStackLayout.IsVisible = false;
			}

			if (Note0.UserName == "User")
			{
				UserNameLabel.TextColor = App.ColorButtonGrayLight;
			}
			else
			{
				UserNameLabel.TextColor = Color.Black;
			}

			// Flag "d" replaces the text, and the media check below also hides the images for such
			// notes.
			if (Note0.Flag == "d")
			{
				TextLabel.Text = "[Deleted]";
			}
			else
			{
				TextLabel.Text = Note0.Text;
			}

			// Setting row R1 to zero height hides the text row while keeping the label in the
			// grid.
			if (!Note0.ShowTextF)
			{
				R1.Height = 0;
			}
			else
			{
				R1.Height = GridLength.Auto;
			}

			// The confirmed row shows when either the note's own flag or its comment flag is "b"
			// or "c".
			if (Note0.Flag == "b" || Note0.Flag == "c" || Note0.Flag_Comment == "b" || Note0.Flag_Comment == "c")
			{
				R2.Height = GridLength.Auto;
				ConfirmedStackLayout.IsVisible = true;
			}
			else
			{
				R2.Height = 0;
				ConfirmedStackLayout.IsVisible = false;
			}

			if (Note0.ShowMediaF && Note0.ImageFile != null && Note0.ImageFile.Count > 0 && Note0.Flag != "d")
			{
				// Images are rebuilt only when the cell has no source yet or the first file name
				// differs from the cached one.
				if (ImageA[0].Source == null || ImageFile != (string)Note0.ImageFile[0])
				{
					ImageFile = (string)Note0.ImageFile[0];

					for (int Num = 0; Num < 8; Num++)
					{
						if (Num < Note0.ImageFile.Count)
						{
							ImageA[Num].Source = Constants.UrlAwsFile + "/" + Note0.ImageFile[Num].ToString().Replace("_Large", "_Small");
							Media.FileWidthHeight(ref Width0, ref Height0, Note0.ImageFile[Num].ToString());
							// The ratio is taken before clamping, so clamped sizes keep the file's
							// proportions. A zero height gives a ratio of 1, a square.
							var Aspect0 = Height0 != 0 ? Width0 / Height0 : 1;

							// Both sides use the same maximum. For an 800 by 400 file and a
							// maximum of 300, Aspect0 is 2, the width becomes 300 and, for a
							// single image, the height is 150.
							if (Width0 > App.NotePage0.SizeImageWidthMax)
							{
								Width0 = App.NotePage0.SizeImageWidthMax;
							}

							if (Height0 > App.NotePage0.SizeImageWidthMax)
							{
								Height0 = App.NotePage0.SizeImageWidthMax;
							}

							if (Aspect0 >= 1)
							{
								// A lone image, or one narrower than 48, uses its capped width.
								// Otherwise the width is random, from 48 up to one less than the
								// capped width, and the height follows from the ratio.
								if (Note0.ImageFile.Count == 1 || Width0 < 48)
								{
									ImageA[Num].WidthRequest = Width0;
								}
								else
								{
									ImageA[Num].WidthRequest = App.NotePage0.Rnd.Next(48, (int)Width0);
								}

								ImageA[Num].HeightRequest = (ImageA[Num].WidthRequest * 1) / Aspect0;
							}
							else
							{
								// Portrait images mirror this: the height is chosen and the width
								// derived.
								if (Note0.ImageFile.Count == 1 || Height0 < 48)
								{
									ImageA[Num].HeightRequest = Height0;
								}
								else
								{
									ImageA[Num].HeightRequest = App.NotePage0.Rnd.Next(48, (int)Height0);
								}

								ImageA[Num].WidthRequest = (ImageA[Num].HeightRequest * Aspect0);
							}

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

			// For example, a count of 3 shows as "3>".
			CommentCountLabel.Text = Note0.CommentCount.ToString() + ">";
		}

		private async void NewImageTapped(object Sender, EventArgs Args)
		{
			Image Image0 = (Image)Sender;
			Note Note0 = (Note)Image0.Parent.BindingContext;

			// Acts only for the demo_admin account and only on a note with a new-image marker. It
			// clears the marker on the note and on the view, then sends the fixed reply to the
			// note's chat with an eight-character key from CreateKey1.
			if (App.UserName == "demo_admin" && !string.IsNullOrEmpty(Note0.NewImage))
			{
				Note0.NewImage = "";
				Image0.Source = "";

				await App.MainPage0.LocalCustomerEnter1(Note0.ChatId, MyMiscCrypto.CreateKey1(8), "Hi, Go to the menu and select QA. You'll get an answer there :)", "", false);
			}
		}

		private void UserImageTapped(object Sender, EventArgs Args)
		{
			Note Note0 = (Note)((Image)Sender).Parent.BindingContext;

			if (Note0.UserId != null && Note0.UserId != "")
			{
				// BackF is set before the profile opens, as in the other two profile tap handlers.
				App.BackF = "o";
				Menu.GoProfileModal(Note0.UserId);
			}
		}

		private void UserLabelTapped(object Sender, EventArgs Args)
		{
			Note Note0 = (Note)((Label)Sender).Parent.BindingContext;

			if (Note0.UserId != null && Note0.UserId != "")
			{
				App.BackF = "o";
				Menu.GoProfileModal(Note0.UserId);
			}
		}

		private void UserPhotoStackLayoutTapped(object Sender, EventArgs Args)
		{
			Note Note0 = (Note)((StackLayout)Sender).Parent.BindingContext;

			if (Note0.UserId != null && Note0.UserId != "")
			{
				App.BackF = "o";
				Menu.GoProfileModal(Note0.UserId);
			}
		}

		private async void NoteListViewTapped(object Sender, EventArgs Args)
		{
			Grid Grid0 = (Grid)Sender;
			Note Note0 = (Note)Grid0.Parent.BindingContext;

			string ChatId = Note0.ChatId;

			if (ChatId != null && ChatId != "")
			{
				// Clearing NewF, NewImage and the grid's first child image removes the new marker
				// before the note is saved and its chat opened.
				Note0.NewF = false;
				Note0.NewImage = "";
				((Image)Grid0.Children[0]).Source = "";

				App.NotePage0.NoteListSave(Note0);

				Menu.GoMain(Note0.AppF, "l", ChatId, Note0.Note0, "n", "");
			}
		}
	}
}
