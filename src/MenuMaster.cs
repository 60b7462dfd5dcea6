/*
 * Builds the side menu page: the constructor titles the page, stores it in App.MenuMaster0 and
 * fills a ListView with a fixed list of MenuMenuItem rows. Each row is drawn as a TextCell bound
 * to the row's Title. No selection handler is attached here, so reacting to a row is left to code
 * that uses the public ListView field. Each new MenuMaster replaces the one held in
 * App.MenuMaster0.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Local
{
    /// <summary>
    /// The side menu: one row for each page Menu.Go opens.
    /// </summary>
    public class MenuMaster : ContentPage
    {
        public ListView ListView;

        public MenuMaster()
        {
            Title = "Menu";
            App.MenuMaster0 = this;

            // Rows appear in this list's order, not in Id order. For example, Review Notes (Id 14)
            // is the sixth row, right after Saved Notes (Id 4).
            ListView = new ListView
            {
                ItemsSource = new List<MenuMenuItem>
                {
                    new MenuMenuItem { Id = 0, Title = "Home" },
                    new MenuMenuItem { Id = 1, Title = "Purpose" },
                    new MenuMenuItem { Id = 2, Title = "Top" },
                    new MenuMenuItem { Id = 3, Title = "My Notes" },
                    new MenuMenuItem { Id = 4, Title = "Saved Notes" },
                    new MenuMenuItem { Id = 14, Title = "Review Notes" },
                    new MenuMenuItem { Id = 5, Title = "Liked Notes" },
                    new MenuMenuItem { Id = 13, Title = "Liked Places" },
                    new MenuMenuItem { Id = 6, Title = "Weekly Places" },
                    new MenuMenuItem { Id = 7, Title = "Timeline Places" },
                    new MenuMenuItem { Id = 12, Title = "Local Places" },
                    new MenuMenuItem { Id = 8, Title = "Block" },
                    new MenuMenuItem { Id = 9, Title = "Settings" },
                    new MenuMenuItem { Id = 10, Title = "Log Out" },
                    new MenuMenuItem { Id = 11, Title = "About" }
                },
                ItemTemplate = new DataTemplate(typeof(TextCell))
            };
            ListView.ItemTemplate.SetBinding(TextCell.TextProperty, "Title");

            Content = ListView;
        }
    }

    public class MenuMenuItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
