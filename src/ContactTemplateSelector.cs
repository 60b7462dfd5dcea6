/*
 * Picks a cell layout for each Contact in a list: items whose ViewcellF is "m" get the margin
 * cell, and all others get the contact cell.
 */
using Xamarin.Forms;

namespace Local;

class ContactTemplateSelector : DataTemplateSelector
{
    private readonly DataTemplate ContactDataTemplate;
    private readonly DataTemplate MarginDataTemplate;

    public ContactTemplateSelector()
    {
        ContactDataTemplate = new DataTemplate(typeof(ContactViewCell));  
        MarginDataTemplate = new DataTemplate(typeof(MarginViewCell));  
    }

    protected override DataTemplate OnSelectTemplate(object Item, BindableObject container)
    {
        Contact Contact0 = (Contact)Item;
        // The cast above throws if the item is not a Contact; a null or any other flag value gives
        // the contact cell.
        if (Contact0.ViewcellF == "m") { return (MarginDataTemplate); }

        return (ContactDataTemplate);
    }
}
