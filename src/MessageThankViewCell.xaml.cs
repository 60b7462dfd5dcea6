using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Local {
[global::Xamarin.Forms.Xaml.XamlFilePath("ViewCell\\MessageThankViewCell.xaml")]
public class MessageThankViewCell : ViewCell
{
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image MessageImage;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image CardClosed;
    #pragma warning restore CS0169
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image CardOpen;
    #pragma warning restore CS0169
    public MessageThankViewCell ()
    {
        this.InitializeComponent();
    }

    protected override async void OnAppearing ()
    {
        base.OnAppearing();
        CardClosed.Opacity = 1;
        CardOpen.Opacity = 0;
        await Task.WhenAny(CardClosed.FadeTo(0, 1000), CardOpen.FadeTo(1, 1000));
    }
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private void InitializeComponent()
    {
        global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MessageThankViewCell));
        MessageImage = this.FindByName<Image>("MessageImage");
        CardClosed = this.FindByName<Image>("CardClosed");
        CardOpen = this.FindByName<Image>("CardOpen");
    }
}
}
