/*
 * Renders one activity Event row: the user's photo or a placeholder, plus a caption chosen by
 * EventF. Taps on the avatar image, the initial or the photo layout open the user's profile. A tap
 * on the event grid instead opens the related chat through Menu.GoMainModal. Every handler reads
 * the Event from the binding context of the tapped view's parent.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Local;

public partial class EventViewCell : ViewCell
{
    public EventViewCell ()
	{
		InitializeComponent ();
    }


    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        Event Event0 = (Event)this.BindingContext;
        if (Event0 == null) return;

        // UserPhoto
        if (Event0.UserPhoto != null && Event0.UserPhoto != "")
        {
            UserImage.IsVisible = false;
            UserInitial.IsVisible = false;
    
            UserPhotoStackLayout.IsVisible = true;
            // Follows the same small-photo rule as the contact cell: "_Large" in the stored name
            // becomes "_Small".
            UserPhotoImage.Source = Constants.UrlAwsSettings + "/" + Event0.UserPhoto.ToString().Replace("_Large", "_Small");
        }
        else
        {
            UserImage.IsVisible = true;
            UserInitial.IsVisible = true;

            UserPhotoStackLayout.IsVisible = false;
        }

        // Event
        switch (Event0.EventF)
        {
            case "h":
                EventLabel.Text = "Purchased hearts";
                break;

            case "l":
                EventLabel.Text = "Sent a heart" ;
                break;

            case "m":
                EventLabel.Text = "New message";
                break;

        }
    }


    //////////
    /// Tap
    //////////
    void UserImageTapped(object Sender, EventArgs Args)
    {
        Event Event0 = (Event)((Image)Sender).Parent.BindingContext;

        // Opening the profile only needs a non-empty UserId; unlike the contact cell, there is no
        // action-mode or UserGroupF check here.
        if (Event0.UserId != null && Event0.UserId != "")
        {
            App.BackF = "o";
            Menu.GoProfileModal(Event0.UserId);
        }
    }


    void UserInitialTapped(object Sender, EventArgs Args)
    {
        Event Event0 = (Event)((Label)Sender).Parent.BindingContext;

        if (Event0.UserId != null && Event0.UserId != "")
        {
            App.BackF = "o";
            Menu.GoProfileModal(Event0.UserId);
        }
    }


    void UserPhotoStackLayoutTapped(object Sender, EventArgs Args)
    {
        Event Event0 = (Event)((StackLayout)Sender).Parent.BindingContext;

        if (Event0.UserId != null && Event0.UserId != "")
        {
            App.BackF = "o";
            Menu.GoProfileModal(Event0.UserId);
        }
    }


    void EventGridTapped(object Sender, EventArgs Args)
    {
        Event Event0 = (Event)((Grid)Sender).Parent.BindingContext;

        if (Event0.UserId != null && Event0.UserId != "")
        {
            // This also needs a UserId, but opens the main modal with the event's AppF and ChatId,
            // a fixed "l" and an empty string as the last argument.
            Menu.GoMainModal(Event0.AppF, "l", Event0.ChatId, "");
        }
    }
}
