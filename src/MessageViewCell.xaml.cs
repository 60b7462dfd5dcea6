using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Local {
[global::Xamarin.Forms.Xaml.XamlFilePath("ViewCell\\MessageViewCell.xaml")]
public class MessageViewCell : ViewCell
{
    bool CustomerRateF;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private RowDefinition R0;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private RowDefinition R1;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private RowDefinition R2;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private RowDefinition R3;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private RowDefinition R4;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private RowDefinition R5;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private RowDefinition R6;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private RowDefinition R7;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image UserImage;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Label UserInitial;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private StackLayout UserPhotoStackLayout;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image UserPhotoImage;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Label UserNameLabel;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image UserMenuImage;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private StackLayout ImageStackLayout;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image ImageImage;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Label TextLabel;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Label LinkLabel;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private StackLayout ConfirmedStackLayout;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private CenterLabel ConfirmedLabel;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Label LocationLabel;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private StackLayout HeartStackLayout;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image HeartImage;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Label HeartLabel;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image ViewImage;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Label ViewLabel;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Label NoteLabel;
    #pragma warning restore CS0169
    public MessageViewCell ()
    {
        this.InitializeComponent();
    }

    protected override void OnBindingContextChanged ()
    {
        double AspectRatio, HeightOrg = 0, WidthOrg = 0;
        base.OnBindingContextChanged();
        Message Message0 = (Message)BindingContext;
        if (Message0 == null) return;
        CustomerRateF = false;

        if (Message0.UserPhoto != null && Message0.UserPhoto != "")
        {
            UserImage.IsVisible = false;
            UserInitial.IsVisible = false;
            UserPhotoStackLayout.IsVisible = true;
            UserPhotoImage.Source = Constants.UrlAwsSettings + "/" + Message0.UserPhoto.ToString().Replace("_Large", "_Small");
        } else
        {
            UserImage.IsVisible = true;
            UserInitial.IsVisible = true;
            UserPhotoStackLayout.IsVisible = false;
        }

        if (Message0.UserName == "User")
        {
            UserNameLabel.TextColor = App.ColorButtonGrayLight;
        } else
        {
            UserNameLabel.TextColor = Color.Black;
        }

        if (Message0.Flag == "d")
        {
            TextLabel.Text = "[Deleted]";
        } else
        {
            TextLabel.Text = Message0.Text;
        }

        if ((Message0.LinkText == null || Message0.LinkText == "") && (Message0.Link == null || Message0.Link == ""))
        {
            R3.Height = new GridLength(0);
        } else
        {
            R3.Height = GridLength.Auto;
        }

        if (Message0.Flag == "b" || Message0.Flag == "c" || Message0.Flag == "f")
        {
            R4.Height = GridLength.Auto;
            ConfirmedStackLayout.IsVisible = true;

            if (Message0.Flag == "b" || Message0.Flag == "c")
            {
                ConfirmedLabel.Text = "Confirmed";
                ConfirmedLabel.BackgroundColor = Color.FromHex("#00d201");
            } else
            {
                ConfirmedLabel.Text = "Incorrect";
                ConfirmedLabel.BackgroundColor = Color.FromHex("#505050");
            }
        } else
        {
            R4.Height = new GridLength(0);
            ConfirmedStackLayout.IsVisible = false;
        }

        if (Message0.Location == null || Message0.Location == "")
        {
            R5.Height = new GridLength(0);
        } else
        {
            R5.Height = GridLength.Auto;
        }

        if (Message0.AppF1 == "q" || Message0.NoteF)
        {
            R6.Height = new GridLength(0);
        } else
        {
            CountSet(Message0.HeartF, Message0.HeartCount, Message0.ViewCount);
            R6.Height = GridLength.Auto;
        }

        if (Message0.Note == null || Message0.Note == "")
        {
            R7.Height = new GridLength(0);
        } else
        {
            R7.Height = GridLength.Auto;
        }

        //--------------------
        // ImageStackLayout
        //--------------------
        if (Message0.ImageByte != null || (Message0.ImageFile != null && Message0.ImageFile != "" && Message0.Flag != "d"))
        {
            if (Message0.ImageByte != null)
            {
                ImageImage.Source = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(Message0.ImageByte);
                });
            } else
            {
                ImageImage.Source = Constants.UrlAwsFile + "/" + Message0.ImageFile.ToString().Replace("_Large", "_Small");
            }

            Media.FileWidthHeight(ref WidthOrg, ref HeightOrg, Message0.ImageFile);
            AspectRatio = WidthOrg / HeightOrg;

            if (WidthOrg > App.MainPage0.SizeImageWidthMax)
            {
                WidthOrg = App.MainPage0.SizeImageWidthMax;
            }

            if (HeightOrg > App.MainPage0.SizeImageWidthMax)
            {
                HeightOrg = App.MainPage0.SizeImageWidthMax;
            }

            if (AspectRatio >= 1)
            {
                ImageImage.WidthRequest = WidthOrg;
                ImageImage.HeightRequest = ImageImage.WidthRequest * 1 / AspectRatio;
            } else
            {
                ImageImage.HeightRequest = HeightOrg;
                ImageImage.WidthRequest = ImageImage.HeightRequest * AspectRatio;
            }

            ImageStackLayout.IsVisible = true;
        } else
        {
            ImageImage.HeightRequest = 0;
            ImageStackLayout.IsVisible = false;
        }
    }

    public void ContactClicked (object sender, EventArgs e)
    {
        Message Message0 = (Message)((MenuItem)sender).CommandParameter;

        if (Message0.UserId != null && Message0.UserId != "")
        {
            App.PlacePage0.ListAddContact("u", Message0.UserName, Message0.UserId, Message0.UserName, Message0.UserPhoto, "", "", "", "", "", "");
        }
    }

    public void BlockClicked (object sender, EventArgs e)
    {
        Message Message0 = (Message)((MenuItem)sender).CommandParameter;

        if (Message0.UserId != null && Message0.UserId != "")
        {
            App.BlockPage0.ListAdd(Message0.UserId, Message0.UserName);
            App.MainPage0.BlockRemove();
        }
    }

    public void PlaceClicked (object sender, EventArgs e)
    {
        Message Message0 = (Message)((MenuItem)sender).CommandParameter;
        App.PlacePage0.New(App.MainPage0, Message0.Latitude, Message0.Longitude, "Save to places");
    }

    //--------------------
    // NameTapped
    //--------------------
    private void UserLabelTapped (object Sender, EventArgs Args)
    {
        if (DependencyService.Get<Interface0>().ActionMode())
        {
            return;
        }

        Message Message0 = (Message)((Label)Sender).Parent.BindingContext;

        if (Message0.UserId != null && Message0.UserId != "")
        {
            App.BackF = "o";
            Menu.GoProfileModal(Message0.UserId);
        }
    }

    private void UserImageTapped (object Sender, EventArgs Args)
    {
        if (DependencyService.Get<Interface0>().ActionMode())
        {
            return;
        }

        Message Message0 = (Message)((Image)Sender).Parent.BindingContext;

        if (Message0.UserId != null && Message0.UserId != "")
        {
            App.BackF = "o";
            Menu.GoProfileModal(Message0.UserId);
        }
    }

    private void UserNameStackLayoutTapped (object Sender, EventArgs Args)
    {
        if (DependencyService.Get<Interface0>().ActionMode())
        {
            return;
        }

        Message Message0 = (Message)((StackLayout)Sender).Parent.BindingContext;

        if (Message0.UserId != null && Message0.UserId != "")
        {
            App.BackF = "o";
            Menu.GoProfileModal(Message0.UserId);
        }
    }

    private async void UserMenuImageTapped (object Sender, EventArgs Args)
    {
        if (App.Menu0.Detail == App.MainCarousel0 && App.MainCarousel0.CurrentPage == App.MainPage0)
        {
            if ((await App.MainPage0.UserMenuImageTapped(Sender, Args)) == "d")
            {
                Message Message0 = (Message)((Image)Sender).Parent.BindingContext;
                Message0.Text = "[Deleted]";
                TextLabel.Text = Message0.Text;
            }
        }
    }

    private void UserPhotoStackLayoutTapped (object Sender, EventArgs Args)
    {
        if (DependencyService.Get<Interface0>().ActionMode())
        {
            return;
        }

        Message Message0 = (Message)((StackLayout)Sender).Parent.BindingContext;

        if (Message0.UserId != null && Message0.UserId != "")
        {
            App.BackF = "o";
            Menu.GoProfileModal(Message0.UserId);
        }
    }

    //--------------------
    // LinkTapped
    //--------------------
    public async void LinkLabelTapped (object Sender, EventArgs Args)
    {
        if (DependencyService.Get<Interface0>().ActionMode())
        {
            return;
        }

        Label Label0 = (Label)Sender;
        string ChatId, Link;
        ChatId = ((Message)Label0.Parent.Parent.BindingContext).ChatId;
        Link = ((Message)Label0.Parent.Parent.BindingContext).Link;

        if (Link == null || Link == "")
        {
            return;
        }

        AppLib.HapticLight();

        switch (Link)
        {
            case "CustomerRate":
                if (CustomerRateF)
                {
                    return;
                }

                CustomerRateF = true;
                App.MainPage0.CustomerRate();
                break;
            case "GoLive":
                App.MainPage0.LiveThread(ChatId);
                break;
            case "GoLiveInstall":
                App.MainPage0.LiveInstall();
                break;
            case "NotePageTabQa":
                Menu.Go(14);
                break;
            default:
                AppLib.OpenUri(Link);
                break;
        }
    }

    //--------------------
    // ImageStackLayout
    //--------------------
    private void ImageStackLayoutTapped (object Sender, EventArgs Args)
    {
        if (DependencyService.Get<Interface0>().ActionMode())
        {
            return;
        }

        AppLib.HapticLight();
        string ImageFile = ((Message)((StackLayout)Sender).Parent.BindingContext).ImageFile;

        if (ImageFile != null && ImageFile != "")
        {
            AppLib.ImageView(Constants.UrlAwsFile + "/" + ImageFile);
        }
    }

    //--------------------
    // HeartImageTapped
    //--------------------
    private async void HeartImageTapped (object Sender, EventArgs Args)
    {
        if (DependencyService.Get<Interface0>().ActionMode())
        {
            return;
        }

        bool SaveF = true;
        Image Image0 = (Image)Sender;
        Message Message0 = (Message)Image0.Parent.BindingContext;
        string Return;

        if (Message0.MessageId != null && Message0.MessageId != "")
        {
            Message0.HeartF = true;
            Message0.HeartCount = Message0.HeartCount + 1;
            CountSet(Message0.HeartF, Message0.HeartCount, Message0.ViewCount);

            Return = await LocalLib.HeartAdd(App.AppF, Message0.UserId, Message0.UserName, Message0.ChatId, App.UserId, App.UserName, App.UserPhoto, Message0.Text, Message0.MessageId);

            if (Return == "Error" || Return == "False")
            {
                SaveF = false;
                DisplayAlert("Connection error");
            }

            if (!Helpers.Settings.HeartBegF)
            {
                if (await LocalLib.HeartBeg())
                {
                    await Purchase.PurchaseInput(App.MainCarousel0.CurrentPage);
                }
            }

            if (Return == "Count")
            {
                SaveF = false;

                if (await LocalLib.HeartCount())
                {
                    await Purchase.PurchaseInput(App.MainCarousel0.CurrentPage);
                }
            }

            if (SaveF)
            {
                Like.Set(Message0.MessageId, true);
            } else
            {
                Message0.HeartF = false;
                Message0.HeartCount = Message0.HeartCount - 1;
                CountSet(Message0.HeartF, Message0.HeartCount, Message0.ViewCount);
            }
        }
    }

    private async Task DisplayAlert (string Message)
    {
        await App.MainCarousel0.CurrentPage.DisplayAlert("", Message, "OK");
    }

    private void CountSet (bool HeartF, int HeartCount, int ViewCount)
    {
        if (HeartF)
        {
            HeartImage.Source = "like_pink_64.png";
        } else
        {
            HeartImage.Source = "like_gray_64_2.png";
        }

        HeartLabel.Text = Lib.Lib.StrK(HeartCount);
        ViewLabel.Text = Lib.Lib.StrK(ViewCount);
    }
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private void InitializeComponent()
    {
        global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MessageViewCell));
        R0 = this.FindByName<RowDefinition>("R0");
        R1 = this.FindByName<RowDefinition>("R1");
        R2 = this.FindByName<RowDefinition>("R2");
        R3 = this.FindByName<RowDefinition>("R3");
        R4 = this.FindByName<RowDefinition>("R4");
        R5 = this.FindByName<RowDefinition>("R5");
        R6 = this.FindByName<RowDefinition>("R6");
        R7 = this.FindByName<RowDefinition>("R7");
        UserImage = this.FindByName<Image>("UserImage");
        UserInitial = this.FindByName<Label>("UserInitial");
        UserPhotoStackLayout = this.FindByName<StackLayout>("UserPhotoStackLayout");
        UserPhotoImage = this.FindByName<Image>("UserPhotoImage");
        UserNameLabel = this.FindByName<Label>("UserNameLabel");
        UserMenuImage = this.FindByName<Image>("UserMenuImage");
        ImageStackLayout = this.FindByName<StackLayout>("ImageStackLayout");
        ImageImage = this.FindByName<Image>("ImageImage");
        TextLabel = this.FindByName<Label>("TextLabel");
        LinkLabel = this.FindByName<Label>("LinkLabel");
        ConfirmedStackLayout = this.FindByName<StackLayout>("ConfirmedStackLayout");
        ConfirmedLabel = this.FindByName<CenterLabel>("ConfirmedLabel");
        LocationLabel = this.FindByName<Label>("LocationLabel");
        HeartStackLayout = this.FindByName<StackLayout>("HeartStackLayout");
        HeartImage = this.FindByName<Image>("HeartImage");
        HeartLabel = this.FindByName<Label>("HeartLabel");
        ViewImage = this.FindByName<Image>("ViewImage");
        ViewLabel = this.FindByName<Label>("ViewLabel");
        NoteLabel = this.FindByName<Label>("NoteLabel");
    }
}
}
