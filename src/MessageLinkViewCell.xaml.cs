/*
 * Message cell with no logic of its own; it only loads its XAML layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Local;

public partial class MessageLinkViewCell : ViewCell
{
    public MessageLinkViewCell ()
	{
		InitializeComponent ();
    }
}
