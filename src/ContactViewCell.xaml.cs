/*
 * Displays one Contact row and handles its taps. On each binding-context change it redraws the
 * selection icon, switches between the photo and the placeholder views, and collapses grid rows R1
 * to R7 whose text fields are empty. Taps on the avatar, its layout or its label open the user's
 * profile. A tap on the select image toggles SelectF and notifies the place page, and the menu
 * image asks for confirmation before deleting the contact. Several of these steps read shared
 * state on App.PlacePage0.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Local;

public partial class ContactViewCell : ViewCell
{
    public ContactViewCell ()
	{
		InitializeComponent ();
    }


    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        Contact Contact0 = (Contact)this.BindingContext;
        // A null context leaves the cell's views as they were.
        if (Contact0 == null) return;

        // Select/unselect
        SelectClicked1(Contact0);

        // UserPhoto
        if (Contact0.UserPhoto != null && Contact0.UserPhoto != "")
        {
            UserImage.IsVisible = false;
            UserInitial.IsVisible = false;
    
            UserPhotoStackLayout.IsVisible = true;
            // The stored name is changed to its small variant and prefixed with the settings base
            // URL, e.g. "a_Large.jpg" becomes "<UrlAwsSettings>/a_Small.jpg".
            UserPhotoImage.Source = Constants.UrlAwsSettings + "/" + Contact0.UserPhoto.ToString().Replace("_Large", "_Small");
        }
        else
        {
            UserImage.IsVisible = true;
            UserInitial.IsVisible = true;

            UserPhotoStackLayout.IsVisible = false;
        }

        // FirstLast
        if (Contact0.FirstLast == null || Contact0.FirstLast.Trim() == "") { R1.Height = 0; }
        else { R1.Height = GridLength.Auto; }

        // Bio
        if (Contact0.Bio == null || Contact0.Bio.Trim() == "") { R2.Height = 0; }
        else { R2.Height = GridLength.Auto; }

        // Company
        if (Contact0.Company == null || Contact0.Company.Trim() == "") { R3.Height = 0; }
        else { R3.Height = GridLength.Auto; }

        // School
        if (Contact0.School == null || Contact0.School.Trim() == "") { R4.Height = 0; }
        else { R4.Height = GridLength.Auto; }

        // Place
        if (Contact0.Place == null || Contact0.Place.Trim() == "") { R5.Height = 0; }
        else { R5.Height = GridLength.Auto; }

        // Location
        if (Contact0.Location == null || Contact0.Location.Trim() == "") { R6.Height = 0; }
        else { R6.Height = GridLength.Auto; }

        // UpdateDateS
        if (Contact0.UpdateDateS == null || Contact0.UpdateDateS.Trim() == "") { R7.Height = 0; }
        else { R7.Height = GridLength.Auto; }

        // NameMenuImage
        if (App.PlacePage0.ContactPlaceF == "h" || App.PlacePage0.ContactPlaceF == "i")
        {
            NameMenuImage.IsVisible = false;
        }
        else
        {
            NameMenuImage.IsVisible = true;
        }
    }


    //////////
    /// Tap
    //////////
    void UserImageTapped(object Sender, EventArgs Args)
    {
        UserTapped((Contact)((Image)Sender).Parent.BindingContext);
    }


    void UserStackLayoutTapped(object Sender, EventArgs Args)
    {
        UserTapped((Contact)((StackLayout)Sender).Parent.BindingContext);
    }


    void UserLabelTapped(object Sender, EventArgs Args)
    {
        UserTapped((Contact)((Label)Sender).Parent.BindingContext);
    }


    void UserTapped(Contact Contact0)
    {
        // Nothing happens while the platform service reports action mode.
        if (DependencyService.Get<Interface0>().ActionMode()) { return; }

        // A profile opens only when UserId is non-empty and UserGroupF is "u".
        if (Contact0.UserId != null && Contact0.UserId != "" && Contact0.UserGroupF == "u")
        {
            App.BackF = "o";
            Menu.GoProfileModal(Contact0.UserId);
        }
    }


    public void SelectClicked(System.Object sender, EventArgs e)
    {
        AppLib.HapticLight();

        Contact Contact0 = (Contact)((Image)sender).Parent.BindingContext;
        // Toggles SelectF, then redraws the icon and lets the place page react to the new
        // selection.
        if (Contact0.SelectF) { Contact0.SelectF = false; }
        else { Contact0.SelectF = true; }

        SelectClicked1(Contact0);

        App.PlacePage0.Select();
    }


    public void SelectClicked1(Contact Contact0)
    {
        // Shows a green ball when selected and a gray circle otherwise; it is called both on
        // rebind and after a tap.
        if (Contact0.SelectF) { SelectImage.Source = "ball_green_36.png"; }
        else { SelectImage.Source = "circle_gray_36.png"; }
    }


    public async void Delete(Contact Contact0)
    {
        // The dialog is shown on the place page, and the contact is removed only if the answer is
        // Yes.
        if (await App.PlacePage0.DisplayAlert("", "Remove " + Contact0.Name + "?", "Yes", "No")) { App.PlacePage0.ListDeleteContact(Contact0); }
    }


    //////////
    /// Tap
    //////////
    void NameMenuImageTapped(object Sender, EventArgs Args)
    {
        Contact Contact0 = (Contact)((Image)Sender).Parent.BindingContext;
        Delete(Contact0);
    }
}
