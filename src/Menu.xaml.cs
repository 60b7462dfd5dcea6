using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Local
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Menu.xaml")]
    public class Menu : MasterDetailPage
    {
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private MenuMaster MasterPage;
        public Menu()
        {
            this.InitializeComponent();

            this.MasterBehavior = MasterBehavior.SplitOnLandscape;

            // メニューの選択時にイベントが発生するように
            App.MenuMaster0.ListView.ItemSelected += this.ListView_ItemSelected;
        }

        // メニューの項目を選択するとページを開く
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuMenuItem;
            if (item == null)
                return;

            if (App.LoginF == false)
            {
                Login();
                this.IsPresented = false;
                App.MenuMaster0.ListView.SelectedItem = null;
                return;
            }

            // ページ遷移（項目ごと）
            Go(item.Id);

            this.IsPresented = false;
            App.MenuMaster0.ListView.SelectedItem = null;

        }

        // ページ遷移（項目ごと）
        public static void Go(Int32 Id)
        {
            AppLib.HapticLight();
            switch (Id)
            {
                // ホーム
                case 0:
                    {
                        // メインページを表示させる
                        App.Menu0.Detail = App.MainCarousel0;
                        App.MainCarousel0.CurrentPage = App.MainPage0;
                        App.MainPage0.AppSet("l", "i", "s");

                        App.Menu0.Detail.Focus();
                        App.MainPage0.OnAppearing1();
                        break;
                    }
                //目的
                case 1:
                    {
                        // メインページを表示させる
                        App.Menu0.Detail = App.MainCarousel0;
                        App.MainCarousel0.CurrentPage = App.MainPage0;
                        App.MainPage0.AppSet("q", "i", "s");

                        App.Menu0.Detail.Focus();
                        App.MainPage0.OnAppearing1();
                        break;
                    }
                // トップ
                case 2:
                    {
                        // ノートページを表示させる
                        App.MainCarousel0.CurrentPage = App.NotePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.NotePage0.NoteListGet("n", "", "t", true, "");
                        App.NotePage0.OnAppearing1();
                        break;
                    }
                // 自分のノート
                case 3:
                    {
                        // ノートページを表示させる
                        App.MainCarousel0.CurrentPage = App.NotePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.NotePage0.NoteListGet("l", "", "t", true, "");
                        App.NotePage0.OnAppearing1();
                        break;
                    }
                // 保存したノート
                case 4:
                    {
                        // ノートページを表示させる
                        App.MainCarousel0.CurrentPage = App.NotePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.NotePage0.NoteListGet("p", "", "t", true, "");
                        App.NotePage0.OnAppearing1();
                        break;
                    }

                // 振り返りノート
                case 14:
                    {
                        // ノートページを表示させる
                        App.MainCarousel0.CurrentPage = App.NotePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.NotePage0.NoteListGet("q", "", "t", true, "");
                        App.NotePage0.OnAppearing1();
                        break;
                    }
                // いいいねしたノート
                case 5:
                    {
                        // ノートページを表示させる
                        App.MainCarousel0.CurrentPage = App.NotePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.NotePage0.NoteListGet("h", "", "t", true, "");
                        App.NotePage0.OnAppearing1();
                        break;
                    }
                // いいねされた場所
                case 13:
                    {
                        App.PlacePage0.Beg();
                        // 場所ページを表示させる
                        App.MainCarousel0.CurrentPage = App.PlacePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.PlacePage0.ListGet("h");
                        App.PlacePage0.PageLib0.TitleSet("t");
                        App.PlacePage0.OnAppearing1();
                        break;
                    }
                // ウィークリー場所
                case 6:
                    {
                        App.PlacePage0.Beg();
                        // 場所ページを表示させる
                        App.MainCarousel0.CurrentPage = App.PlacePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.PlacePage0.ListGet("p");
                        App.PlacePage0.PageLib0.TitleSet("t");
                        App.PlacePage0.OnAppearing1();
                        break;
                    }
                // タイムライン場所
                case 7:
                    {
                        App.PlacePage0.Beg();
                        // 場所ページを表示させる
                        App.MainCarousel0.CurrentPage = App.PlacePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.PlacePage0.ListGet("c");
                        App.PlacePage0.PageLib0.TitleSet("t");
                        App.PlacePage0.OnAppearing1();
                        break;
                    }
                // ローカル場所
                case 12:
                    {
                        // 場所ページを表示させる
                        Go(7);
                        App.PlacePage0.InviteSetN();
                        break;
                    }
                // ブロック
                case 8:
                    {
                        App.BackF = "m";
                        App.BlockPage0.Beg();
                        App.Menu0.Detail = App.BlockPage0;
                        App.Menu0.Detail.Focus();
                        break;
                    }
                // 設定
                case 9:
                    {
                        App.BackF = "m";
                        GoSettingsModal();
                        break;
                    }
                // ログアウト
                case 10:
                    {
                        App.LoginF = false;
                        App.AppEnd();
                        App.UserName = "";
                        App.UserId = "";
                        Local.Helpers.Settings.User0 = "";
                        Local.Helpers.Settings.Password = "";

                        App.Menu0.Detail = App.LoginPage0;
                        App.Menu0.Detail.Focus();
                        break;
                    }
                // このアプリについて
                case 11:
                    {
                        App.Menu0.Detail = App.AboutPage0;
                        App.Menu0.Detail.Focus();
                        break;
                    }
            }
        }


        // タブバーのリンク屋ページ遷移（遷移先ごと）
        public static void GoTabbar(Int32 Id)
        {
            if (App.DelayF == false)
                return;

            AppLib.HapticLight();
            PopModalAsyncAll();
            App.BackF = "0";
            switch (Id)
            {
                // メインページに遷移する
                case 0:
                    {
                        if (App.Menu0.Detail == App.MainCarousel0 && App.MainCarousel0.CurrentPage == App.MainPage0)
                        {
                            App.MainPage0.AppSet("l", "", "s");
                        }
                        else
                        {
                            App.Menu0.Detail = App.MainCarousel0;
                            App.MainCarousel0.CurrentPage = App.MainPage0;
                            App.MainPage0.OnAppearing1();
                        }
                        break;
                    }
                // ノートページを描画する
                case 1:
                    {
                        // ノート一覧ページにいる場合はリストを再度取得する。そうでない場合は、ノート一覧ページに遷移する
                        if (App.Menu0.Detail == App.MainCarousel0 && App.MainCarousel0.CurrentPage == App.NotePage0)
                        {
                            App.NotePage0.NoteListGet(App.NotePage0.ListF, "", "t", true, "");
                        }
                        else
                        {
                            App.MainCarousel0.CurrentPage = App.NotePage0;
                            App.Menu0.Detail = App.MainCarousel0;
                        }
                        App.NotePage0.OnAppearing1();
                        App.NotePage0.TitleSet("t");

                        if (App.NotePage0.ListF == null || App.NotePage0.ListF == "")
                        {
                            App.NotePage0.NoteListGet("n", "", "t", true, "");
                        }
                        break;
                    }
                // 場所ページを描画する
                case 2:
                    {
                        // 場所一覧ページにいる場合はリストを再度取得する。そうでない場合は、場所一覧ページに遷移する
                        if (App.Menu0.Detail == App.MainCarousel0 && App.MainCarousel0.CurrentPage == App.PlacePage0)
                        {
                            App.PlacePage0.ListGet(App.PlacePage0.ContactPlaceF);
                        }
                        else
                        {
                            App.MainCarousel0.CurrentPage = App.PlacePage0;
                            App.Menu0.Detail = App.MainCarousel0;
                        }
                        App.PlacePage0.OnAppearing1();
                        App.PlacePage0.Beg();

                        App.PlacePage0.PageLib0.TitleSet("t");

                        if (App.PlacePage0.ContactPlaceF == null || App.PlacePage0.ContactPlaceF == "")
                        {
                            App.PlacePage0.ListGet("h");
                        }
                        break;
                    }
                // プロフィールページを描画する
                case 3:
                    {
                        App.ProfilePage0.Beg(App.UserId);
                        App.MainCarousel0.CurrentPage = App.ProfilePage0;
                        App.Menu0.Detail = App.MainCarousel0;
                        App.ProfilePage0.OnAppearing1();

                        App.ProfilePage0.PageLib0.TitleSet("t");

                        if (App.ProfilePage0.ProfileLib0.ListF == null || App.ProfilePage0.ProfileLib0.ListF == "")
                        {
                            App.ProfilePage0.ListGet();
                            App.ProfilePage0.TabSettingsSet();
                        }
                        break;
                    }
            }
        }


        // プロフィールページにモーダル遷移する
        public static void GoProfileModal(string UserId)
        {
            AppLib.HapticLight();
            ProfilePage profilePage = new ProfilePage("m");

            profilePage.Beg(UserId);
            App.Menu0.Detail.Navigation.PushModalAsync(profilePage);
            App.Menu0.Detail.Focus();

            if (UserId == App.UserId)
            {
                profilePage.ListGet();
            }
            profilePage.TabSettingsSet();
        }

        // 設定ページにモーダル遷移する
        public static void GoSettingsModal()
        {
            AppLib.HapticLight();
            App.SettingsPage0.Beg();
            App.Menu0.Detail.Navigation.PushModalAsync(App.SettingsPage0);
            App.Menu0.Detail.Focus();
            App.SettingsPage0.TabSettingsSet();
        }


        // メインページに遷移する
        public static async void GoMain(String AppF, String AppF1, String ChatId, String Note0, String BackF, String Function)
        {
            AppLib.HapticLight();
            App.Menu0.Detail = App.MainCarousel0;
            App.MainCarousel0.CurrentPage = App.MainPage0;
            App.BackF = BackF;
            App.MainPage0.AppSet(AppF != "" ? AppF : App.AppF, "", "");
            App.AppF1 = AppF1 != "" ? AppF1 : App.AppF1;

            if (Note0 != "")
            {
                App.MainPage0.ContactSet("l", "", "", "", 0, 0, 0, Note0);
            }
            App.Menu0.Detail.Focus();
            App.MainPage0.OnAppearing1();

            // ローカルトークならす
            if (App.AppF == "l")
            {
                await App.MainPage0.LocalCustomerWait(ChatId, "o");
            }
            else
            {
                await App.MainPage0.CustomerWait(AppF1, ChatId, "o", Function);
            }

        }

        // メインページにモーダル遷移する
        public static async void GoMainModal(String AppF, String AppF1, String ChatId, String Note0)
        {
            AppLib.HapticLight();
            App.MainPageModal = new MainPage("m");

            App.BackF = "o";
            App.MainPageModal.AppSet(AppF, "", "");
            App.MainPageModal.ContactSet("l", "", "", "", 0, 0, 0, Note0);
            await App.Menu0.Detail.Navigation.PushModalAsync(App.MainPageModal);

            // ローカルトークならす
            if (AppF == "l")
            {
                await App.MainPageModal.LocalCustomerWait(ChatId, "o");
            }
            else
            {
                await App.MainPageModal.CustomerWait(AppF1, ChatId, "o", "");
            }

        }

        // カメラの画面に飛ばす
        public static void GoMainNew(String ModeF, String AppF)
        {
            AppLib.HapticLight();
            PopModalAsyncAll();
            App.Menu0.Detail = App.MainCarousel0;
            App.MainCarousel0.CurrentPage = App.MainPage0;
            App.BackF = "0";
            App.MainPage0.AppSet(AppF, "i", "");

            App.Menu0.Detail.Focus();
            App.MainPage0.OnAppearing1();

            if (ModeF == "p")
            {
                App.MainPage0.PhotoButtonClicked(null, null);
            }
            else if (ModeF == "c")
            {
                App.MainPage0.CameraButtonClicked(null, null);
            }
            else if (ModeF == "n")
            {
                App.MainPage0.StartTapped(null, null);
            }
        }

        // パーミッション
        public static void GoPermissionModal(String ModeF, String ReturnF, String BackF)
        {
            AppLib.HapticLight();
            App.PermissionPage0.Beg(ModeF, ReturnF, BackF);
            App.Menu0.Detail.Navigation.PushModalAsync(App.PermissionPage0);
            App.Menu0.Detail.Focus();
        }

        // メッセージ画面に飛ばす
        public static void GoMessage(String UserId, String UserName)
        {
            AppLib.HapticLight();
            PopModalAsyncAll();
            App.Menu0.Detail = App.MainCarousel0;
            App.MainCarousel0.CurrentPage = App.MainPage0;
            App.MainPage0.AppSet("l", "", "s");
            App.MainPage0.ContactSet("c", UserId, UserName, "", 0, 0, 0, UserName);
            App.Menu0.Detail.Focus();
        }

        // ビデオ画面に飛ばす
        public static async Task GoVideo(String ChatId, String UserId)
        {
            await App.MainPage0.LiveThread1(ChatId, UserId);
        }

        // メニューを開く
        public static void GoMenu()
        {
            AppLib.HapticLight();
            App.BackF = "0";
            PopModalAsyncAll();
            App.Menu0.IsPresented = true;
        }

        // 直前のコンテンツページを開く
        public static void GoClose()
        {
            AppLib.HapticLight();
            App.BackF = "0";
            PopModalAsyncAll();
            App.Menu0.Detail = App.MainCarousel0;
            App.MainCarousel0.CurrentPage = App.MainPage0;
        }

        // 一つ前のページを開く
        public static void GoBack()
        {
            AppLib.HapticLight();
            String Page = App.BackF;
            App.BackF = "0";
            switch (Page)
            {
                // 場所ページに戻る
                case "c":
                    {
                        App.Menu0.Detail = App.MainCarousel0;
                        App.MainCarousel0.CurrentPage = App.PlacePage0;
                        App.Menu0.Detail.Focus();
                        break;
                    }
                // プロフィールページに戻る
                case "p":
                    {
                        App.Menu0.Detail = App.MainCarousel0;
                        App.MainCarousel0.CurrentPage = App.ProfilePage0;
                        App.Menu0.Detail.Focus();
                        break;
                    }
                // メニューに戻る
                case "m":
                    {
                        GoMenu();
                        break;
                    }
                // モーダル１つ上に戻る
                case "o":
                    {
                        PopModalAsyncOne();
                        break;
                    }
                // プロフィールモーダル一秒上に戻る
                case "a":
                    {
                        PopModalAsyncOne();
                        App.ProfilePage0.Beg(App.UserId);
                        App.ProfilePage0.OnAppearing1();
                        break;
                    }
                // ノートページに戻る
                case "n":
                    {
                        App.Menu0.Detail = App.MainCarousel0;
                        App.MainCarousel0.CurrentPage = App.NotePage0;
                        App.Menu0.Detail.Focus();
                        break;
                    }
                // ホームに戻る
                default:
                    {
                        Go(0);
                        break;
                    }
            }
        }


        // モーダルを一個ずつ戻る
        public static async void PopModalAsyncOne()
        {
            if (App.Menu0.Detail.Navigation.ModalStack.Count > 0)
            {
                await App.Menu0.Detail.Navigation.PopModalAsync();
            }
        }

        // モーダルをすべて戻る
        public static async void PopModalAsyncAll()
        {
            Int32 Count1 = App.Menu0.Detail.Navigation.ModalStack.Count;
            for (Int32 i = 0; i < Count1; i++)
            {
                if (App.Menu0.Detail.Navigation.ModalStack.Count > 1)
                {
                    App.Menu0.Detail.Navigation.ModalStack[App.Menu0.Detail.Navigation.ModalStack.Count - 2].IsVisible = false;
                }
                await App.Menu0.Detail.Navigation.PopModalAsync(false);
            }
        }

        // ログインを画面に飛ばす
        public static void Login()
        {
            App.Menu0.Detail = App.LoginPage0;
            App.Menu0.Detail.Focus();
        }

        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(global::Local.Menu).GetTypeInfo().Assembly.GetName(), ResourcePath = "Menu.xaml", Instance = this }))
            {
                __InitComponentRuntime();
                return;
            }

            if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null))
            {
                __InitComponentRuntime();
                return;
            }

            var MasterPage = new global::Local.MenuMaster();
            var detail = new global::Xamarin.Forms.NavigationPage();
            var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("MasterPage", MasterPage);
            if (MasterPage.StyleId == null)
            {
                MasterPage.StyleId = "MasterPage";
            }

            this.MasterPage = MasterPage;
            this.Master = MasterPage;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(MasterPage, new global::System.Uri("Menu.xaml", global::System.UriKind.RelativeOrAbsolute), 8, 10);
            this.Detail = detail;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(detail, new global::System.Uri("Menu.xaml", global::System.UriKind.RelativeOrAbsolute), 11, 10);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(this, new global::System.Uri("Menu.xaml", global::System.UriKind.RelativeOrAbsolute), 2, 2);
        }

        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Local.Menu));
            MasterPage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Local.MenuMaster>(this, "MasterPage");
        }
    }
}
