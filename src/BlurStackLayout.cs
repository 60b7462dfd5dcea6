/*
 * Declares a StackLayout subclass that adds nothing beyond the base constructor.
 */
using Xamarin.Forms;

namespace Local
{
    public class BlurStackLayout : StackLayout
    {
        public BlurStackLayout() : base()
        {
        }
    }
}
