/*
 * Picks a cell template for each list item: a Message whose ViewcellF is "m" gets the margin cell,
 * and any other gets the message cell.
 */
using Xamarin.Forms;
namespace Local {
internal partial class MessageTemplateSelector : DataTemplateSelector
{
    readonly DataTemplate MessageDataTemplate;
    readonly DataTemplate MarginDataTemplate;

    /// <summary>
    /// Builds both templates once, and every item reuses them.
    /// </summary>
    public MessageTemplateSelector ()
    {
        MessageDataTemplate = new DataTemplate(typeof(MessageViewCell));
        MarginDataTemplate = new DataTemplate(typeof(MarginViewCell));
    }

    protected override DataTemplate OnSelectTemplate (object Item, BindableObject container)
    {
        // An item that is not a Message makes this cast throw.
        Message Message0 = (Message)Item;

        if (Message0.ViewcellF == "m")
        {
            return MarginDataTemplate;
        } else
        {
            return MessageDataTemplate;
        }
    }
}
}
