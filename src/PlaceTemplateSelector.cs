/*
 * Picks the cell for each place in a list: places whose ViewcellF is "m" get a MarginViewCell, and
 * the rest get a PlaceViewCell, using two templates built once.
 */
using Xamarin.Forms;

namespace Local
{
	class PlaceTemplateSelector : DataTemplateSelector
	{
		readonly DataTemplate PlaceDataTemplate;
		readonly DataTemplate MarginDataTemplate;

		public PlaceTemplateSelector()
		{
			PlaceDataTemplate = new DataTemplate(typeof(PlaceViewCell));
			MarginDataTemplate = new DataTemplate(typeof(MarginViewCell));
		}

		protected override DataTemplate OnSelectTemplate(object Item, BindableObject container)
		{
			var Place0 = (Place)Item;

			if (Place0.ViewcellF == "m")
			{
				return MarginDataTemplate;
			}
			else
			{
				return PlaceDataTemplate;
			}
		}
	}
}
