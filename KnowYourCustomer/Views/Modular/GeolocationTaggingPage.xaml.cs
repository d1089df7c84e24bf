/*
 * Code-behind for a compiled XAML page that builds its markup when constructed and shows no
 * progress header.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KnowYourCustomer.Infrastructure;

namespace KnowYourCustomer.Views.Modular
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeolocationTaggingPage : GeolocationTaggingPageXaml
    {
        public GeolocationTaggingPage()
        {
            InitializeComponent();
        }
		
		/// <summary>
		/// The empty body means calls to this override add no header, whatever steps and current
		/// position are passed.
		/// </summary>
		public override void AddProgressHeader(IList<int> all, int current)
        {
        }
    }
}
