/*
 * Renders a progress strip for a multi-step flow: each number in the list becomes a padded label,
 * and the label equal to the current step gets white text on the primary colour.
 */
using System.Collections.Generic;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProgressHeader : ContentView
    {
        public MyProgressHeader(IList<int> all, int current)
        {
            InitializeComponent();

            foreach (var item in all)
            {
                var label = new Label
                {     
                    Style = (Style)Application.Current.Resources["StyleLabelText"],
                    Text = $" {item} ",
                    Margin = new Thickness(2, 0, 2, 0)
                };
                // Matched by value, so if the list holds the current number twice, both labels are
                // highlighted, and if none match, no label is.
                if (item == current)
                {
                    label.TextColor = Color.White;
                    label.BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"];
                }
                StackLayoutAll.Children.Add(label);
            }

            if (ModuleHelper.CheckIsBokerAssisted())
            {
                LabelBroker.IsVisible = true;
            }
        }
    }
}
