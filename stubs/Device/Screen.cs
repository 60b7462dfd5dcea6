// Stands in for the renderers and the touch screen: what is in front, lists' rows on screen, focus, the text screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace LocalDevice
{
    /// <summary>One numbered line of the screen and what it stands for.</summary>
    class ScreenItem
    {
        public string Kind;
        public object Target;
        public ListView List;
        public int Row;
    }

    /// <summary>
    /// What the renderers and the touch screen do: keeps the page in front (Appearing/Disappearing),
    /// the pages platform-enabled, each list's on-screen window of rows (ItemAppearing), the focus,
    /// and walks the page in front into numbered lines.
    /// </summary>
    class ScreenWalker
    {
        /// <summary>
        /// A fixed window of ten rows stands in for the rows that fit the screen, where the
        /// platform's list renderers show as many rows as the list's height and row heights allow.
        /// </summary>
        public const int RowsShown = 10;

        public readonly List<ScreenItem> Items = new List<ScreenItem>();
        readonly Dictionary<ListView, int> FirstRow = new Dictionary<ListView, int>();
        readonly Dictionary<ListView, Dictionary<object, Cell>> Shown = new Dictionary<ListView, Dictionary<object, Cell>>();
        readonly HashSet<object> Hooked = new HashSet<object>();
        readonly HashSet<ListView> Failed = new HashSet<ListView>();
        readonly FieldInfo[] AppPages = typeof(Local.App).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
            .Where(x => typeof(Page).IsAssignableFrom(x.FieldType)).ToArray();
        Page FrontPage;
        VisualElement FocusedView;
        StringBuilder Text;

        /// <summary>The page the user sees: the top modal, else the main page's detail or current page.</summary>
        public static Page Front(bool MenuF)
        {
            Page Main = Application.Current?.MainPage;
            if (Main == null)
                return null;
            var Modals = Main.Navigation.ModalStack;
            Page Page0 = Modals.Count > 0 ? Modals[Modals.Count - 1] : Main;
            while (true)
            {
                if (Page0 is FlyoutPage Flyout)
                    Page0 = MenuF && Flyout.IsPresented ? Flyout.Flyout : Flyout.Detail;
                else if (Page0 is IPageContainer<Page> Container && Container.CurrentPage != null)
                    Page0 = Container.CurrentPage;
                else
                    return Page0;
            }
        }

        /// <summary>Runs on the UI loop each time its queue empties, as the platform renders.</summary>
        public void Track()
        {
            if (Application.Current == null)
                return;
            Enable(Application.Current.MainPage);
            foreach (var Modal in Application.Current.MainPage?.Navigation.ModalStack ?? new List<Page>())
                Enable(Modal);
            foreach (var Field in AppPages)
                Enable(Field.GetValue(null) as Page);

            Page Page0 = Front(false);
            if (Page0 != FrontPage)
            {
                Page Old = FrontPage;
                FrontPage = Page0;
                if (FocusedView != null)
                    Focus(FocusedView, false);
                try
                {
                    Old?.SendDisappearing();
                }
                finally
                {
                    Page0?.SendAppearing();
                }
            }

            // A list keeps its rows shown while its page is away (a carousel keeps its pages' views):
            // coming back raises no ItemAppearing for rows that were on screen.
            var Lists = Visible(Front(true)).OfType<ListView>().ToList();
            foreach (var List0 in Lists)
            {
                try
                {
                    ShowRows(List0);
                }
                catch (Exception X)
                {
                    if (Failed.Add(List0))
                        Phone.Print("[error] list rows: " + X.GetType().Name + ": " + X.Message);
                }
            }
        }

        static void Enable(Page Page0)
        {
            if (Page0 == null)
                return;
            if (!Page0.IsPlatformEnabled)
                Page0.IsPlatformEnabled = true;
            foreach (var Child in ((IElementController)Page0).LogicalChildren.OfType<Page>())
                Enable(Child);
        }

        static ITemplatedItemsList<Cell> Rows(ListView List0) => ((ITemplatedItemsView<Cell>)List0).TemplatedItems;

        (int First, int Last) Window(ListView List0)
        {
            int Count = Rows(List0).Count;
            FirstRow.TryGetValue(List0, out int First);
            First = Math.Max(0, Math.Min(First, Count - RowsShown));
            FirstRow[List0] = First;
            return (First, Math.Min(Count, First + RowsShown) - 1);
        }

        /// <summary>
        /// Raises ItemAppearing/ItemDisappearing for the rows (items) that come on or leave the
        /// screen; a cell is made only for a row that comes on.
        /// </summary>
        void ShowRows(ListView List0)
        {
            var (First, Last) = Window(List0);
            var Items0 = ((ITemplatedItemsView<Cell>)List0).ListProxy;
            Shown.TryGetValue(List0, out var Before);
            var Now = new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance);
            var Coming = new List<Cell>();
            for (int i = First; i <= Last; i++)
            {
                if (Before == null || !Before.TryGetValue(Items0[i], out Cell Cell0))
                    Coming.Add(Cell0 = Rows(List0)[i]);
                Now[Items0[i]] = Cell0;
            }
            Shown[List0] = Now;
            foreach (var Gone in Before?.Where(x => !Now.ContainsKey(x.Key)) ?? Enumerable.Empty<KeyValuePair<object, Cell>>())
                List0.SendCellDisappearing(Gone.Value);
            foreach (var Cell0 in Coming)
                List0.SendCellAppearing(Cell0);
        }

        /// <summary>The next rows of the list come on screen; false at its end.</summary>
        public bool Scroll(ListView List0)
        {
            int First = Window(List0).First;
            // Scrolling jumps a whole window of RowsShown rows at a time, where a touch scroll on
            // the platform moves the list by the distance dragged.
            FirstRow[List0] = First + RowsShown;
            return Window(List0).First != First;
        }

        void ScrollTo(ListView List0, ScrollToRequestedEventArgs E)
        {
            int Index = Rows(List0).GetGlobalIndexOfItem(((ITemplatedItemsListScrollToRequestedEventArgs)E).Item);
            if (Index < 0)
                return;
            int First = Window(List0).First;
            switch (E.Position)
            {
                case ScrollToPosition.Start: First = Index; break;
                case ScrollToPosition.End: First = Index - RowsShown + 1; break;
                case ScrollToPosition.Center: First = Index - RowsShown / 2; break;
                default:
                    if (Index < First) First = Index;
                    else if (Index >= First + RowsShown) First = Index - RowsShown + 1;
                    break;
            }
            FirstRow[List0] = First;
            Window(List0);
        }

        /// <summary>Focus as the renderer gives it: IsFocused raises Focused/Unfocused.</summary>
        public void Focus(VisualElement View0, bool FocusF)
        {
            if (FocusF && FocusedView != null && FocusedView != View0)
                FocusedView.SetValue(VisualElement.IsFocusedPropertyKey, false);
            View0.SetValue(VisualElement.IsFocusedPropertyKey, FocusF);
            FocusedView = FocusF ? View0 : FocusedView == View0 ? null : FocusedView;
        }

        void Hook(Element Element0)
        {
            if (!Hooked.Add(Element0))
                return;
            if (Element0 is ListView List0)
            {
                List0.ScrollToRequested += (s, e) => ScrollTo(List0, e);
                List0.IsPlatformEnabled = true; // hands over a scroll asked for before
            }
            else if (Element0 is InputView || Element0 is Picker)
                ((VisualElement)Element0).FocusChangeRequested += (s, e) =>
                {
                    Focus((VisualElement)Element0, e.Focus);
                    e.Result = true;
                };
        }

        static bool IsShown(Element Element0) => !(Element0 is VisualElement View0) || (View0.IsVisible && View0.Opacity > 0);

        /// <summary>The visible elements under Element0; a list's rows are not walked here.</summary>
        IEnumerable<Element> Visible(Element Element0)
        {
            if (Element0 == null || !IsShown(Element0))
                yield break;
            Hook(Element0);
            yield return Element0;
            if (Element0 is ListView)
                yield break;
            foreach (var Child in ((IElementController)Element0).LogicalChildren.ToList())
                foreach (var Element1 in Visible(Child))
                    yield return Element1;
        }

        static bool Tappable(Element Element0) =>
            Element0 is View View0 && !(View0 is Button) && View0.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string ImageName(ImageSource Source)
        {
            switch (Source)
            {
                case FileImageSource File0: return File0.File;
                case UriImageSource Uri0: return System.IO.Path.GetFileName(Uri0.Uri?.AbsolutePath ?? "");
                case null: return "";
                default: return "(image)";
            }
        }

        static string LabelText(Label Label0) => (Label0.Text ?? Label0.FormattedText?.ToString() ?? "").Trim();

        /// <summary>The texts and image names inside an element, for a tappable layout or a row.</summary>
        string Summary(Element Element0)
        {
            var Parts = new List<string>();
            foreach (var Element1 in Visible(Element0))
            {
                if (Element1 is Label Label0 && LabelText(Label0) != "")
                    Parts.Add(LabelText(Label0));
                else if (Element1 is Image Image0 && ImageName(Image0.Source) != "")
                    Parts.Add(ImageName(Image0.Source));
                else if (Element1 is Button Button0 && !string.IsNullOrEmpty(Button0.Text))
                    Parts.Add(Button0.Text.Trim());
            }
            string Text0 = string.Join(" | ", Parts).Replace("\n", " ");
            return Text0.Length > 80 ? Text0.Substring(0, 77) + "..." : Text0;
        }

        static string Flags(VisualElement View0) => View0.IsEnabled ? "" : " (disabled)";

        string Describe(Element Element0)
        {
            if (Tappable(Element0))
            {
                string Text0 = Summary(Element0);
                if (Text0 == "")
                    Text0 = Element0.StyleId ?? "";
                if (Text0 == "" && Element0.Parent != null)
                    Text0 = string.Join(" | ", ((IElementController)Element0.Parent).LogicalChildren.OfType<Label>().Select(LabelText).Where(x => x != ""));
                Text0 = Text0 == "" ? "(" + Element0.GetType().Name + ")" : Text0;
                return "[tap] " + Text0 + Flags((VisualElement)Element0);
            }
            switch (Element0)
            {
                case Label Label0:
                    return LabelText(Label0) == "" ? null : "[label] " + LabelText(Label0).Replace("\n", "\\n");
                case Entry Entry0:
                    return "[entry] " + Input(Entry0.Text, Entry0.Placeholder, Entry0.IsPassword) + (Entry0.IsFocused ? " (focused)" : "") + Flags(Entry0);
                case Editor Editor0:
                    return "[editor] " + Input(Editor0.Text, Editor0.Placeholder, false) + (Editor0.IsFocused ? " (focused)" : "") + Flags(Editor0);
                case SearchBar Search0:
                    return "[search] " + Input(Search0.Text, Search0.Placeholder, false) + Flags(Search0);
                case Button Button0:
                    return "[button] " + (string.IsNullOrEmpty(Button0.Text) ? ImageName(Button0.ImageSource) : Button0.Text.Trim()) + Flags(Button0);
                case Switch Switch0:
                    return "[switch] " + (Switch0.IsToggled ? "on" : "off") + Flags(Switch0);
                case CheckBox Check0:
                    return "[check] " + (Check0.IsChecked ? "on" : "off") + Flags(Check0);
                case Picker Picker0:
                    return "[picker] " + Picker0.Title + ": " + (Picker0.SelectedIndex >= 0 && Picker0.SelectedIndex < Picker0.Items.Count ? Picker0.Items[Picker0.SelectedIndex] : "(none)")
                        + " {" + string.Join(" | ", Picker0.Items.Select((x, i) => i + " " + x)) + "}" + Flags(Picker0);
                default:
                    return null;
            }
        }

        static string Input(string Text0, string Placeholder, bool PasswordF) =>
            string.IsNullOrEmpty(Text0) ? "(" + (string.IsNullOrEmpty(Placeholder) ? "empty" : Placeholder) + ")" : PasswordF ? new string('*', Text0.Length) : Text0.Replace("\n", "\\n");

        void Add(string Kind, object Target, string Line, ListView List0, int Row)
        {
            Items.Add(new ScreenItem { Kind = Kind, Target = Target, List = List0, Row = Row });
            Text.AppendLine(Items.Count.ToString().PadLeft(3) + " " + Line);
        }

        void Walk(Element Element0, string Indent, ListView List0 = null, int Row = -1)
        {
            if (Element0 == null || !IsShown(Element0))
                return;
            Hook(Element0);
            if (Element0 is ListView List1)
            {
                WalkList(List1, Indent);
                return;
            }
            string Line = Describe(Element0);
            if (Line != null)
                Add(Line.Substring(1, Line.IndexOf(']') - 1), Element0, Indent + Line, List0, Row);
            foreach (var Child in ((IElementController)Element0).LogicalChildren.ToList())
                Walk(Child, Indent, List0, Row);
        }

        void WalkList(ListView List0, string Indent)
        {
            var Rows0 = Rows(List0);
            var (First, Last) = Window(List0);
            Add("list", List0, Indent + "[list] " + Rows0.Count + " rows" + (Rows0.Count > 0 ? ", showing " + (First + 1) + "-" + (Last + 1) : "")
                + (List0.IsPullToRefreshEnabled ? ", pull to refresh" : "") + (List0.IsRefreshing ? ", refreshing" : ""), List0, -1);
            Walk(List0.HeaderElement, Indent + "  ", List0);
            for (int i = First; i <= Last; i++)
            {
                var Cell0 = Rows0[i];
                string Text0 = Cell0 is TextCell Text1 ? string.Join(" | ", new[] { Text1.Text, Text1.Detail }.Where(x => !string.IsNullOrEmpty(x)))
                    : Cell0 is ViewCell View0 ? Summary(View0.View) : "";
                Add("row", Cell0, Indent + "  [row] " + Text0 + (Cell0.IsEnabled ? "" : " (disabled)"), List0, i);
                if (Cell0 is ViewCell View1)
                    Walk(View1.View, Indent + "    ", List0, i);
                foreach (var Action0 in Cell0.ContextActions)
                    Add("action", Action0, Indent + "    [action] " + Action0.Text, List0, i);
            }
            Walk(List0.FooterElement, Indent + "  ", List0);
        }

        /// <summary>The numbered lines of the page in front (the side menu when it is open).</summary>
        public string Render(IEnumerable<string> DialogLines, IList<IDictionary<string, object>> Pushes)
        {
            Items.Clear();
            Text = new StringBuilder();
            foreach (var Line in DialogLines)
                Text.AppendLine(Line);
            Page Page0 = Front(true);
            if (Page0 == null)
                Text.AppendLine("== (no page) ==");
            else
            {
                bool MenuF = Application.Current.MainPage is FlyoutPage Flyout && Flyout.IsPresented && Page0 == Flyout.Flyout;
                Text.AppendLine("== " + Page0.GetType().Name + (string.IsNullOrEmpty(Page0.Title) ? "" : " \"" + Page0.Title + "\"") + (MenuF ? " (side menu)" : "") + " ==");
                Walk(Page0, "");
            }
            if (Pushes.Count > 0)
            {
                Text.AppendLine("-- notifications --");
                foreach (var Push in Pushes)
                    Add("push", Push, "[push] " + Value(Push, "Title") + ": " + Value(Push, "Body"), null, -1);
            }
            return Text.ToString().TrimEnd('\n', '\r');
        }

        public static string Value(IDictionary<string, object> Data, string Key) =>
            Data.TryGetValue(Key, out object Value0) ? Value0?.ToString() ?? "" : "";
    }
}
