using Xamarin.Forms;

namespace Local;

/// <summary>
/// Picks the row layout per Event: items flagged "m" get the spacer row with a title, all others
/// the event row.
/// </summary>
class EventTemplateSelector : DataTemplateSelector
{
    private readonly DataTemplate EventDataTemplate;
    private readonly DataTemplate MarginDataTemplate;

    public EventTemplateSelector()
    {
        EventDataTemplate = new DataTemplate(typeof(EventViewCell));  
        MarginDataTemplate = new DataTemplate(typeof(MarginViewCell));  
    }

    protected override DataTemplate OnSelectTemplate(object Item, BindableObject container)
    {
        Event Event0 = (Event)Item;
        if (Event0.ViewcellF == "m") { return (MarginDataTemplate); }

        return (EventDataTemplate);
    }
}
