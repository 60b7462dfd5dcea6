/*
 * Declares three empty subclasses, two of Picker and one of Button, each only calling its base
 * constructor.
 */
using Xamarin.Forms;

namespace Local
{
    public class PickerB : Picker
    {
        public PickerB() : base()
        {
        }
    }

    public class PickerB14 : Picker
    {
        public PickerB14() : base()
        {
        }
    }

    public class FlatButton : Button
    {
        public FlatButton() : base()
        {
        }
    }
}
