using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
namespace Local {
[global::Xamarin.Forms.Xaml.XamlFilePath("ViewCell\\MessageOutViewCell.xaml")]
public class MessageOutViewCell : ViewCell
{
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    #pragma warning disable CS0169
    private Image MessageImage;
    #pragma warning restore CS0169
    public MessageOutViewCell ()
    {
        this.InitializeComponent();
    }
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private void InitializeComponent()
    {
        global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MessageOutViewCell));
        MessageImage = this.FindByName<Image>("MessageImage");
    }
}
}
