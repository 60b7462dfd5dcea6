/*
 * This is the cell the template selectors pick for items flagged "m"; its code only loads the
 * compiled XAML.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Local;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MarginViewCell : ViewCell
{
    public MarginViewCell ()
	{
		InitializeComponent ();
    }
}
