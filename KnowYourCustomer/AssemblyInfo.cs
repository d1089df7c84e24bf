using Xamarin.Forms.Xaml;

// Every XAML file of the app is compiled by XamlC, App.xaml and the pages without an attribute of
// their own included.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
