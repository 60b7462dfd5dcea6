/*
 * Builds the page's visual tree from its markup at run time, then binds each named element in that
 * tree to the page field of the same name, so the page's code can reach controls such as the chat
 * list, the send editor and the tab bar buttons. The markup must be loaded before any lookup runs,
 * because the lookups search the name scope that the load fills.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Local
{
    [XamlFilePath("MainPage.xaml")]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Returns nothing; its whole result is the change to this page's content and to the named
        /// fields, so code that reads those fields has to run after this method returns.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // Parses the markup tied to the MainPage type and applies it to this existing
            // instance, which sets its content and registers every x:Name in the page's name
            // scope; without this call each lookup below would find nothing.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Local.MainPage));
            // Each lookup searches the name scope for exactly the string given and converts the
            // result to the stated type; a name missing from the markup leaves its field null, so
            // renaming an element in the markup means changing the matching string here too.
            ChatStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "ChatStackLayout");
            ChatListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "ChatListView");
            BlurStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "BlurStackLayout");
            MenuStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "MenuStackLayout");
            MenuButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "MenuButton");
            BackStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "BackStackLayout");
            BackButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "BackButton");
            WeegyStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "WeegyStackLayout");
            WeegyImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "WeegyImage");
            AppFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "AppFrame");
            // The type argument must match the element's real type in the markup, here the app's
            // own CenterLabel rather than a stock Label, so changing one side without the other
            // breaks this line.
            AppButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Local.CenterLabel>(this, "AppButton");
            TitleLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "TitleLabel");
            RangeGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "RangeGrid");
            RangeBoxView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "RangeBoxView");
            RangeStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "RangeStackLayout");
            // The eight range images are fetched one at a time under the names RangeImage0 to
            // RangeImage7; a ninth image in the markup would need its own line and field, since
            // nothing here loops over the names.
            RangeImage0 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RangeImage0");
            RangeImage1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RangeImage1");
            RangeImage2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RangeImage2");
            RangeImage3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RangeImage3");
            RangeImage4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RangeImage4");
            RangeImage5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RangeImage5");
            RangeImage6 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RangeImage6");
            RangeImage7 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RangeImage7");
            RangeLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "RangeLabel");
            IntroStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "IntroStackLayout");
            IntroButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "IntroButton");
            IntroStackLayout1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "IntroStackLayout1");
            EntryGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "EntryGrid");
            SendImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "SendImage");
            // SendEntry0 is looked up as the app's EditorB type, so the markup element with that
            // name has to be of that type as well.
            SendEntry0 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Local.EditorB>(this, "SendEntry0");
            CloseButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "CloseButton");
            SendButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "SendButton");
            TabbarGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "TabbarGrid");
            PhotoGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "PhotoGrid");
            PhotoButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "PhotoButton");
            CameraButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "CameraButton");
            StartLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "StartLabel");
            LeaveLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LeaveLabel");
            HomeButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "HomeButton");
            NewMainImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "NewMainImage");
            MessageButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "MessageButton");
            NewNoteImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "NewNoteImage");
            SearchButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "SearchButton");
            ProfileButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "ProfileButton");
            // WaitImage is the last binding here; an element named in the markup but not listed in
            // this method gets no field and can only be reached by a lookup of its own.
            WaitImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "WaitImage");
        }
    }
}
