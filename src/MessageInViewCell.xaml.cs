/*
 * Message cell whose menu action blocks the sender: with a non-empty UserId it adds the user to
 * the block page's list, then calls MainPage0.BlockRemove.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Local;

public partial class MessageInViewCell : ViewCell
{
    public MessageInViewCell ()
	{
		InitializeComponent ();
    }


    public void BlockClicked(System.Object sender, EventArgs e)
    {
        // The message comes from the menu item's CommandParameter, not from the cell's binding
        // context.
        Message Message0 = (Message)((MenuItem)sender).CommandParameter;

        if (Message0.UserId != null && Message0.UserId != "")
        {
            App.BlockPage0.ListAdd(Message0.UserId, Message0.UserName);
            App.MainPage0.BlockRemove();
        }
    }
}
