/*
 * Declares an Entry subclass that adds nothing beyond the base constructor.
 */
using Xamarin.Forms;

namespace Local
{
    public class EntryB : Entry
    {
        public EntryB() : base()
        {
        }
    }
}
