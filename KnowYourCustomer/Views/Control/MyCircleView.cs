/*
 * A Frame preset as a small rounded box with no shadow, fixed padding and side margins.
 */
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Control
{
    public class MyCircleView : Frame
    {
        public MyCircleView()
        {
            Margin = new Thickness(2, 0, 2, 0);
            Padding = (Thickness) 6;
            HasShadow = false;
            CornerRadius = 6f;
        }
    }
}
