/*
 * A permission screen that shows up to five permission rows (camera, microphone, notification,
 * location, contacts), checks them through the platform service and asks for the missing ones. A
 * caller must call Beg with a five-character mask before the page appears, because OnAppearing and
 * every handler read that mask. Taps change the static flags and icons, MessageClear turns Next on
 * or off from those flags, and NextButtonClicked asks the platform for the final answer. On
 * success the page closes and hands control to location or to the place list.
 */
using System;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Local
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PermissionPage : ContentPage
	{
		public bool StatusF;
		public string BackF, ReturnF;
		/// <summary>
		/// Mask bytes, one per row: 0 camera, 1 microphone, 2 notification, 3 location, 4 contact.
		/// A '1' means the row is shown and its permission is required.
		/// </summary>
		private Byte[] ModeF;
		/// <summary>
		/// These flags are static, so every instance of this page shares them. They hold the last
		/// known state or the user's last tap, which is not always what the platform has granted.
		/// </summary>
		private static Boolean PermissionCameraF, PermissionLocationF, PermissionMicrophoneF,
		PermissionNotificationF, PermissionContactF;

		public PermissionPage()
		{
			InitializeComponent();
			App.PageBeg(this, WeegyImage, null, NextButton);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The top safe-area inset is passed only on iOS 11 and later; on other platforms and
			// versions it is 0. The icons are read again each time the page appears, so changes
			// made in the phone's settings show up on return.
			App.PageOnAppearing(this, Device.RuntimePlatform == Device.iOS && Lib.Lib.ConvertDoubleString(DeviceInfo.VersionString) >= 11 ? On<iOS>().SafeAreaInsets().Top : 0, null, null, null, null);
			PermissionSet();
		}

		/// <summary>
		/// The string parameter shadows the field, so the row checks below compare chars while
		/// later code compares bytes. The mask needs at least five characters, or indexing throws.
		/// </summary>
		public void Beg(String ModeF, String ReturnF, String BackF)
		{
			this.ModeF = Encoding.ASCII.GetBytes(ModeF);
			this.ReturnF = ReturnF;
			this.BackF = BackF;
			// For example, the mask "10010" shows only the camera and location rows at height 50
			// and collapses the rest to 0.
			if (ModeF[0] == '1') R0.Height = 50;
			else R0.Height = new GridLength(0);
			if (ModeF[1] == '1') R1.Height = 50;
			else R1.Height = new GridLength(0);
			if (ModeF[2] == '1') R2.Height = 50;
			else R2.Height = new GridLength(0);
			if (ModeF[3] == '1') R3.Height = 50;
			else R3.Height = new GridLength(0);
			if (ModeF[4] == '1') R4.Height = 50;
			else R4.Height = new GridLength(0);
			// The back button appears only when BackF is non-empty, but BackButtonClicked acts
			// only for "c".
			BackButton.IsVisible = BackF != "";
			MessageClear();
		}

		/// <summary>
		/// Only rows whose mask byte is '1' are queried. The flags of hidden rows keep whatever
		/// value they had before.
		/// </summary>
		private void PermissionSet()
		{
			if (ModeF[0] == '1')
			{
				if (DependencyService.Get<Interface0>().PermissionCameraChk()) {
					PermissionCameraF = true;
					CameraImage.Source = "ball_green_36.png";
				} else {
					PermissionCameraF = false;
					CameraImage.Source = "circle_gray_36.png";
					}
			}
			if (ModeF[1] == '1')
			{
				if (DependencyService.Get<Interface0>().PermissionMicrophoneChk()) {
					PermissionMicrophoneF = true;
					MicrophoneImage.Source = "ball_green_36.png";
				} else {
					PermissionMicrophoneF = false;
					MicrophoneImage.Source = "circle_gray_36.png";
					}
			}
			if (ModeF[2] == '1')
			{
				if (DependencyService.Get<Interface0>().PermissionNotificationChk()) {
					PermissionNotificationF = true;
					NotificationImage.Source = "ball_green_36.png";
				} else {
					PermissionNotificationF = false;
					NotificationImage.Source = "circle_gray_36.png";
					}
			}
			if (ModeF[3] == '1')
			{
				if (DependencyService.Get<Interface0>().PermissionLocationChk()) {
					PermissionLocationF = true;
					LocationImage.Source = "ball_green_36.png";
				} else {
					PermissionLocationF = false;
					LocationImage.Source = "circle_gray_36.png";
					}
			}
			if (ModeF[4] == '1')
			{
				if (DependencyService.Get<Interface0>().PermissionContactChk()) {
					PermissionContactF = true;
					ContactImage.Source = "ball_green_36.png";
				} else {
					PermissionContactF = false;
					ContactImage.Source = "circle_gray_36.png";
					}
			}
		}

		/// <summary>
		/// Tapping a green item only turns it gray here and does not revoke anything on the
		/// platform. Tapping a gray item sends a request and turns it green at once, without
		/// waiting for the result.
		/// </summary>
		private void CameraTapped(object Sender, EventArgs Args)
		{
			AppLib.HapticLight();
			if (PermissionCameraF)
			{
				PermissionCameraF = false;
				CameraImage.Source = "circle_gray_36.png";
			}
			else
			{
				DependencyService.Get<Interface0>().PermissionCameraReq();
				PermissionCameraF = true;
				CameraImage.Source = "ball_green_36.png";
			}
			MessageClear();
		}

		private void MicrophoneTapped(object Sender, EventArgs Args)
		{
        	AppLib.HapticLight();
			if (PermissionMicrophoneF)
			{
				PermissionMicrophoneF = false;
				MicrophoneImage.Source = "circle_gray_36.png";
			}
			else
			{
				DependencyService.Get<Interface0>().PermissionMicrophoneReq();
				PermissionMicrophoneF = true;
				MicrophoneImage.Source = "ball_green_36.png";
			}
			MessageClear();
		}

		private void NotificationTapped(object Sender, EventArgs Args)
		{
        	AppLib.HapticLight();
			if (PermissionNotificationF)
			{
				PermissionNotificationF = false;
				NotificationImage.Source = "circle_gray_36.png";
			}
			else
			{
				DependencyService.Get<Interface0>().PermissionNotificationReq();
				PermissionNotificationF = true;
				NotificationImage.Source = "ball_green_36.png";
			}
			MessageClear();
		}

		private void LocationTapped(object Sender, EventArgs Args)
		{
        	AppLib.HapticLight();
			if (PermissionLocationF)
			{
				PermissionLocationF = false;
				LocationImage.Source = "circle_gray_36.png";
			}
			else
			{
				DependencyService.Get<Interface0>().PermissionLocationReq();
				PermissionLocationF = true;
				LocationImage.Source = "ball_green_36.png";
			}
			MessageClear();
		}

		private void ContactTapped(object Sender, EventArgs Args)
		{
	       	AppLib.HapticLight();
			if (PermissionContactF)
			{
				PermissionContactF = false;
				ContactImage.Source = "circle_gray_36.png";
			}
			else
			{
				DependencyService.Get<Interface0>().PermissionContactReq();
				PermissionContactF = true;
				ContactImage.Source = "ball_green_36.png";
			}
			MessageClear();
		}

		/// <summary>
		/// The notification byte (index 2) is not part of this test. So for the mask "10110", Next
		/// is enabled once camera and location are flagged, whatever the notification state is.
		/// </summary>
		private void MessageClear()
		{
			if ((ModeF[0] == '0' || PermissionCameraF) &&
			(ModeF[1] == '0' || PermissionMicrophoneF) &&
			(ModeF[3] == '0' || PermissionLocationF) &&
			(ModeF[4] == '0' || PermissionContactF)) AppLib.ButtonEnable(NextButton);
			else AppLib.ButtonDisable(NextButton);
			MessageLabel.Text = "";
		}

		/// <summary>
		/// It closes the modal, then switches the menu with the place page's invite mode set to
		/// "i".
		/// </summary>
		void BackButtonClicked(object sender, EventArgs e)
		{
			if (BackF == "c")
			{
				App.BackF = "0";
				App.PlacePage0.InviteF = "i";
				App.Menu0.Detail.Navigation.PopModalAsync();
				Menu.Go(7);
			}
		}

		async void NextButtonClicked(object sender, EventArgs e)
		{
	       	AppLib.HapticLight();
			// Next is disabled first, so repeated taps cannot start the check twice while the
			// awaits run.
			AppLib.ButtonDisable(NextButton);
			if (DependencyService.Get<Interface0>().PermissionChk(ModeF))
			{
				App.PermissionF = true;
				await App.Menu0.Detail.Navigation.PopModalAsync();
				// "s" starts location and retries the position with "a". Any other value reloads
				// the place list with "i".
				if (ReturnF == "s")
				{
					App.Location0.Beg();
					await App.Location0.PositionSetRetry("a");
				}
				else await App.PlacePage0.ListGet("i");
			}
			else
			{
				App.PermissionF = false;
				// When every required flag is already true but the platform check still failed, a
				// local tap cannot fix it, so the user is sent to settings. Otherwise an inline
				// message is shown.
				if ((ModeF[0] == '0' || PermissionCameraF == true) &&
				(ModeF[1] == '0' || PermissionMicrophoneF) &&
				(ModeF[2] == '0' || PermissionNotificationF) &&
				(ModeF[3] == '0' || PermissionLocationF) &&
				(ModeF[4] == '0' || PermissionContactF))
				{
					await this.DisplayAlert("", "Please enable all permissions.", "OK");
					DependencyService.Get<Interface0>().GoSettings();
				}
				else MessageLabel.Text = "Please enable all permissions.";
				// The icons and flags are re-read from the platform after a failed check, so an
				// item tapped green but not actually granted goes back to gray. Next is on again,
				// so the user can check once more after granting in the phone's settings.
				PermissionSet();
				AppLib.ButtonEnable(NextButton);
			}
		}

		public Boolean PermissionChk(String ModeF)
		{
			// In test mode the check always passes and skips notification setup.
			if (App.TestF) return true; 
			Boolean StatusF = DependencyService.Get<Interface0>().PermissionChk(Encoding.ASCII.GetBytes(ModeF));
			// Notifications are set up only after the whole mask passes. This method works from
			// its own argument and needs no earlier Beg call.
			if (StatusF) DependencyService.Get<Interface0>().NotificationInit();
			return(StatusF);
		}
	}
}
