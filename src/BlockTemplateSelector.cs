/*
 * Picks a cell layout for each Block in a list: items flagged as margin rows get the margin cell,
 * and all others get the block cell.
 */
using Xamarin.Forms;

namespace Local;

class BlockTemplateSelector : DataTemplateSelector
{
    private readonly DataTemplate BlockDataTemplate;
    private readonly DataTemplate MarginDataTemplate;

    public BlockTemplateSelector()
    {
        BlockDataTemplate = new DataTemplate(typeof(BlockViewCell));  
        MarginDataTemplate = new DataTemplate(typeof(MarginViewCell));  
    }

    protected override DataTemplate OnSelectTemplate(object Item, BindableObject container)
    {
        Block Block0 = (Block)Item;
        // Only the exact value "m" selects the margin template; any other ViewcellF, including
        // null, falls through to the block cell.
        if (Block0.ViewcellF == "m") { return (MarginDataTemplate); }

        return (BlockDataTemplate);
    }
}
