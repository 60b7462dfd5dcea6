using Xamarin.Forms.Xaml;

// MessageViewCell keeps its own InitializeComponent (LoadFromXaml + FindByName), so its XAML has no
// x:Class; this attribute is how LoadFromXaml finds the embedded MessageViewCell.xaml.
[assembly: XamlResourceId("Local.MessageViewCell.xaml", "MessageViewCell.xaml", typeof(Local.MessageViewCell))]
