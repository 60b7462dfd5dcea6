/*
 * Holds state for a DataTemplateSelector: a current user ID exposed as a property, and four
 * DataTemplate fields.
 */
using Xamarin.Forms;

namespace Local
{
    internal partial class MessageTemplateSelector : DataTemplateSelector
    {
        private string currentUserID;

        public string CurrentUserID
        {
            get { return currentUserID; }
            // Stores any value as given, including null, with no validation.
            set { currentUserID = value; }
        }

        private DataTemplate inDataTemplate;
        private DataTemplate outDataTemplate;
        private DataTemplate audioInTemplate;
        private DataTemplate audioOutTemplate;
    }
}
