using System;
using Xamarin.Forms;

namespace Local
{
	public partial class PlaceViewCell : ViewCell
	{
		public PlaceViewCell()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			Place Place0 = (Place)BindingContext;
			if (Place0 == null) return;

			// Refreshes the select icon on every rebind, since recycled cells would otherwise keep
			// the previous place's state.
			SelectClicked1(Place0);

			if (Place0.Text == null || Place0.Text == "")
			{
				// An empty text collapses its row and returns early.
				R1.Height = 0;
				return;
			}

			R1.Height = GridLength.Auto;
		}

		private void ListListViewTapped(object Sender, EventArgs Args)
		{
			// Taps are ignored while the platform reports action mode so selection does not also
			// open the place.
			if (DependencyService.Get<Interface0>().ActionMode())
			{
				return;
			}

			Grid Grid0 = (Grid)Sender;
			Place Place0 = (Place)Grid0.Parent.BindingContext;

			if (Place0.Name != null && Place0.Name != "")
			{
				// Loads this place's notes before switching to tab 1, so the switch finds a list
				// under way and does not start the "Me" list alongside it.
				App.NotePage0.NoteListGet("a", Place0.Name, "t", true, "");

				Menu.GoTabbar(1);

				// Set after GoTabbar, which resets it, so the notes page shows Back to the places.
				App.BackF = "c";
			}
		}

		public void SelectClicked(object sender, EventArgs e)
		{
			AppLib.HapticLight();

			Image Image0 = (Image)sender;
			Place Place0 = (Place)Image0.Parent.BindingContext;

			//control select
			Place0.SelectF = !Place0.SelectF;

			//show select
			SelectClicked1(Place0);

			App.PlacePage0.Select();
		}

		public void SelectClicked1(Place Place0)
		{
			if (Place0.SelectF)
			{
				SelectImage.Source = "ball_green_36.png";
			}
			else
			{
				SelectImage.Source = "circle_gray_36.png";
			}
		}

		public async void Delete(Place Place0)
		{
			if (await App.PlacePage0.DisplayAlert("", "Remove " + Place0.Name + "?", "Yes", "No"))
			{
				// Removal happens only on "Yes" and is written out right after so the stored list
				// matches the screen.
				App.PlacePage0.PlaceList.Remove(Place0);

				App.PlacePage0.ListWrite("p");
			}
		}

		private void NameMenuImageTapped(object Sender, EventArgs Args)
		{
			Image Image0 = (Image)Sender;
			Place Place0 = (Place)Image0.Parent.BindingContext;

			Delete(Place0);
		}
	}
}
