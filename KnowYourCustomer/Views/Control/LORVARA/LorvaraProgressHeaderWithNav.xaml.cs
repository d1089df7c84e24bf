/*
 * Builds a step-progress header with one colored circle per step id, plus an optional broker
 * label, an optional help icon and a title.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KnowYourCustomer.Helpers;

namespace KnowYourCustomer.Views.Control.LORVARA
{
        
	#pragma warning disable CS0108
	#region XF Ext

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LorvaraProgressHeaderWithNav : MyProgressHeaderWithNavXaml
    {
        public LorvaraProgressHeaderWithNav(IList<int> all, int current, string title)
        {
            InitializeComponent ();

            foreach (var id in all)
            {
                var circle = new MyCircleView();

                // Compares id values, not positions: with all = {1, 2, 3} and current = 2, ids 1
                // and 2 get the dark color and 3 gets gray.
                if (id <= current)
                    circle.BackgroundColor =
                        (Color) Application.Current.Resources["ColorPrimaryDark"];
                else
                    circle.BackgroundColor =
                        (Color) Application.Current.Resources["ColorGrayLight"];

                // Circles appear in the order of all.
                StackLayoutAll.Children.Add(circle);
            }

            if(ModuleHelper.CheckIsBokerAssisted())
            {
                LabelBroker.IsVisible = true;
            }
            
            // A null config or Enabled false leaves the icon's opacity unchanged.
            if (ModuleHelper.CurrentHelpConfigModel?.Enabled == true)
            {
                ImageHelpIcon.Opacity = 1;
            }

            LabelTitle.Text = title;
        }
    }
	
	#endregion XF Ext
	#pragma warning restore CS0108
}
