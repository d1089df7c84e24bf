using System;
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Control
{
    /// <summary>
    /// A switch whose text is a view of its own: tapping the box toggles it, tapping the text raises
    /// ViewClicked instead, for example to open the document that is agreed to.
    /// </summary>
    public class MySwitchWithView : MySwitch
    {
        public event EventHandler ViewClicked;

        public MySwitchWithView()
        {
            var textLabel = this.FindByName<Label>("TextLabel");
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => ViewClicked?.Invoke(this, e);
            textLabel.GestureRecognizers.Clear();
            textLabel.GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
