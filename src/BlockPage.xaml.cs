/*
 * Shows and stores a per-user list of blocked users. ListGet loads the list from the REST service,
 * falls back to the XML copy kept in Settings when that fails, and binds the result to
 * ListListView. ListAdd inserts a user and sorts the rows by name, and ListWrite saves the list
 * locally and posts it back. Beg loads the list and then labels the dates. BlockListF lets the
 * load run only once.
 */
using System;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;
using Lib;
using Plugin.FirebasePushNotification;
using Plugin.Media;
using Newtonsoft.Json;
using RestService;

namespace Local {
  [XamlCompilation(XamlCompilationOptions.Compile)] public partial class BlockPage : ContentPage {
  // Page ---------------
    public string BlockListF = "0";

    /// <summary>
    /// Bound to ListListView. ListClear and ListGet replace it with a new collection, so
    /// ItemsSource has to be set again after each replacement.
    /// </summary>
    public ObservableCollection<Block> List = new ObservableCollection<Block>();

    private PageLib 
      PageLib0;

    public BlockPage() {
      InitializeComponent();

      // Hands the page's layouts and tab controls to PageLib0, which TabSet, ItemAppearing and
      // ListRefresh use later.
      PageLib0 = new PageLib(
        null,
        ListListView,
 
        MenuStackLayout,
        
        CloseStackLayout,
        
        BackStackLayout,
        
        BlurStackLayout,
        
        TabGrid,
        null,
        TabLabel0,
        TabBoxView0,
        null,
        null,
        null,
        null,
        
        TabStackLayout,
        
        200,
        BlurStackLayout,
        App.HeightTitleTab,null,
        0
      );

  // ListListView ---------------------------
      ListListView.HasUnevenRows = true;

      LabelSet();
      PageLib0.TabSet("0");
// Events -----------------------------------------
      ListListView.ItemAppearing += ItemAppearing;
      // Makes XAML bindings resolve against this page's public members.
      this.BindingContext = this;
    } //Main

    public async void Beg() {
      PageLib0.ItemAppearingF = "t";
      // Awaited so that ListUpdate labels the rows that were just loaded.
      await ListGet();
      ListUpdate(); 
    }
    
    protected override void OnAppearing() {
      base.OnAppearing();
      double st=0;
      // The top safe-area inset is read only on iOS 11 or later; on other platforms st stays 0.
      if (Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(DeviceInfo.VersionString)>=11) {
        st = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Top;
      }
      App.PageOnAppearing(this,st,null,null,null,null);
      PageLib0.OnAppearing();
    } //OnAppearing

    public void ItemAppearing(object Sender, ItemVisibilityEventArgs e) {
      // Gives -1 if the item is not in the current List.
      int i = List.IndexOf((Block)e.Item);
      PageLib0.ItemAppearing(i,3);
    } // ItemAppearing

    void MenuButtonClicked(object sender, EventArgs e) { Menu.GoMenu(); } 
    void CloseButtonClicked(object sender, EventArgs e) { Menu.GoClose(); }
    void BackButtonClicked(object sender, EventArgs e) { App.BackF="m"; Menu.GoBack(); }

    public void LabelSet() { // After Constructor, after lang selected
    }

    private static string SqlText(string s) {
      // Doubles single quotes so the value stays inside a quoted literal; null becomes an empty
      // string.
      return s == null ? "" : s.Replace("'", "''");
    }
// -----------------------------------------------------------
    public async void ListWrite() {
      // The local copy is written before the post, so it is kept even if the request fails; errors
      // from the post are ignored.
      Local.Helpers.Settings.BlockList = Lib.Lib.StrXmlObj(List);
      try {
        RestService.RestService rs = new RestService.RestService(Constants.UrlRest);
        await rs.Post("AppServiceSet", "<Key>" + App.KeyMethod + "</Key>" +
          "<Table>Users</Table><Query>User_Id='" + SqlText(App.UserId) + "'</Query>"+
          "<Data>Block_List|nstring|"+WebUtility.UrlEncode(Local.Helpers.Settings.BlockList)+"</Data>");
      } catch {}
    } // ListWrite

// ----------------------------------------------------------------------
    public void ListClear() {
      // Detaches the list, swaps in an empty collection and rebinds it, turning HasUnevenRows off
      // and back on around the change.
      ListListView.ItemsSource = null;
      ListListView.HasUnevenRows = false;
      List = new ObservableCollection<Block>();
      ListListView.ItemsSource = List;
      ListListView.HasUnevenRows = true;
    } // Clear
// ----------------------------------------------------------------------
    public void ListUpdate() {
      if (List!=null) {
        foreach (Block Block0 in List) {
          // Also applies to the header row, which has no real date.
          Block0.UpdateDateS = "Blocked " + StrDateTime.Get(Block0.UpdateDate);
        }
      }
    } // ListUpdate
// ----------------------------------------------------------------------
    public async Task<string> ListGet() {
      // After the first call BlockListF is "1", so later calls return at once; nothing here sets
      // it back to "0".
      if (BlockListF == "1") return "";
      BlockListF = "1";
      PageLib0.ListRefresh(true);
      PageLib0.ItemAppearingDir = 0;
      PageLib0.ItemAppearingF = "t";
      ListClear();
      string StrData;
      RestService.RestService rs = new RestService.RestService(Constants.UrlRest);
      bool lF = false;
      try {
        List<string> RptL = await rs.Get("AppServiceGet_A", "Key=" + App.KeyMethod +
          "&Query=select Block_List from Users where User_Id='" + SqlText(App.UserId) + "'" +
          "&Data=Block_List|nstring"+
          "&F=");
        if (RptL != null && RptL.Count > 0) {
          // "True" in slot 0 marks success. Field 0 of the packed RptL[1] is URL-decoded into the
          // list XML, which is also cached in Settings.
          if (RptL[0]=="True") {
            StrData = WebUtility.UrlDecode(Lib.Lib.StrPckSep(RptL[1],0));
            List = Lib.Lib.StrObjXml<ObservableCollection<Block>>(StrData);
            Local.Helpers.Settings.BlockList=StrData;
            lF = true;
          }
        }
      } catch {}
      // Used when the request throws or does not report success; with no cached XML, the cleared
      // empty List remains.
      if (lF==false) {
        if (Local.Helpers.Settings.BlockList!=null && Local.Helpers.Settings.BlockList!="") {
          List = Lib.Lib.StrObjXml<ObservableCollection<Block>>(Local.Helpers.Settings.BlockList);
        }
      }
      // If deserializing left List null, an empty bound collection takes its place.
      if (List == null) ListClear();
      ListListView.ItemsSource = List;
      PageLib0.ListRefresh(false);
      return ""; 
    } // ListGet
// -------------------------------------------------------------------------
    public void ListAdd(string UserId, string User) {
      // Empty ids and UserIds already in the list are ignored, so each user appears at most once.
      if (UserId==null || UserId=="") return;
      if (List!=null) {
        foreach (Block o in List) {
          if (o.UserId == UserId) return;//If records exist, return
        }
      }
      string[] ImageColor = ListAddImage(User);
      // User needs at least one character to supply the initial.
      string UserInitial = User.Substring(0,1).ToUpper();
      DateTime d = DateTime.Now;
      // An empty list first gets a header row with empty User. For example, adding "Bob" to an
      // empty list gives [header, Bob]. The empty name keeps the header first after sorting.
      if (List.Count==0) List.Add(new Block{ViewcellF="m",User="",Margin=App.HeightTitleNavbar+App.HeightTitleTab});
      List.Add(new Block{UserId=UserId,User=User,UserInitial=UserInitial,Image=ImageColor[0],ImageTextcolor=ImageColor[1],UpdateDate=d,UpdateDateS="Blocked "+StrDateTime.Get(d)});
      // Sorts by User, then saves locally and posts the list through ListWrite.
      Lib.Lib.ObservableCollectionSort<Block>(List, (a,b) => a.User.CompareTo(b.User));
      
      ListWrite();
    } //ListAdd
// -------------------------------------------------------------------------
    public string[] ListAddImage(string User) {
      // Users with the same name share one image and text colour; otherwise PageLib.ListAddImage1
      // supplies a new pair.
      string[] s = new string[2];
      if (List!=null) {
        foreach (Block o in List) {
          if (o.User == User) {
            s[0] = o.Image;
            s[1] = o.ImageTextcolor;
            return s;
          }
        }
      }
      return PageLib.ListAddImage1();
    } //ListAddImage
  } //class
} //Namespace
