/*
 * Picks the cell for each note in a list: notes whose ViewcellF is "m" get a MarginViewCell, and
 * every other note gets a NoteViewCell.
 */
using Xamarin.Forms;

namespace Local
{
	class NoteTemplateSelector : DataTemplateSelector
	{
		readonly DataTemplate NoteDataTemplate;
		readonly DataTemplate NoteMediaDataTemplate;
		readonly DataTemplate MarginDataTemplate;

		/// <summary>
		/// The templates are built once here and shared by all items.
		/// </summary>
		public NoteTemplateSelector()
		{
			NoteDataTemplate = new DataTemplate(typeof(NoteViewCell));
			NoteMediaDataTemplate = new DataTemplate(typeof(NoteMediaViewCell));
			MarginDataTemplate = new DataTemplate(typeof(MarginViewCell));
		}

		protected override DataTemplate OnSelectTemplate(object Item, BindableObject container)
		{
			var Note0 = (Note)Item;

			if (Note0.ViewcellF == "m")
			{
				return MarginDataTemplate;
			}
			else
			{
				return NoteDataTemplate;
			}
		}
	}
}
