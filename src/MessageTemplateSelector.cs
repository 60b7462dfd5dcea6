using Xamarin.Forms;

namespace Local
{
    /// <summary>
    /// Picks the row template for each message: text or audio, and sent by the current user or
    /// received. Must be set before rows are built.
    /// </summary>
    public class MessageTemplateSelector : DataTemplateSelector
    {
        public MessageTemplateSelector()
        {
            // Retain instances!
            this.inDataTemplate = new DataTemplate(typeof(InMessageCell));
            this.outDataTemplate = new DataTemplate(typeof(OutMessageCell));
            this.audioInTemplate = new DataTemplate(typeof(AudioMessageCell));
            this.audioOutTemplate = new DataTemplate(typeof(OutAudioMessageCell));
        }

        private string currentUserID;

        public string CurrentUserID
        {
            get { return currentUserID; }
            set { currentUserID = value; }
        }

        private DataTemplate inDataTemplate;
        private DataTemplate outDataTemplate;
        private DataTemplate audioInTemplate;
        private DataTemplate audioOutTemplate;

        /// <summary>
        /// Non-message items get no template. A message counts as outgoing only when its sender
        /// equals CurrentUserID, so an unset ID shows every message as incoming.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            messageData msg = item as messageData;
            if (msg == null)
                return null;

            // Only the exact string "0" means text; any other audio value, including null, picks
            // an audio cell.
            return msg.audio == "0" ? (msg.sender == currentUserID ? this.outDataTemplate : this.inDataTemplate) : (msg.sender == currentUserID ? this.audioOutTemplate : this.audioInTemplate);
        }
    }
}
