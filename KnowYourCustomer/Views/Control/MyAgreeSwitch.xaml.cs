/*
 * Defines an agree toggle in two layers. The abstract base holds Text, Identifier and a DoesAgree
 * flag, and forwards the inner control's toggle and tap handlers to MyToggled and MyTapped with
 * itself as sender. The XAML-backed subclass turns DoesAgree into a two-way bindable property that
 * pushes each new value into the SwitchAgree checkbox.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    public abstract class MyAgreeSwitchXaml : ContentView
    {
        public string Text { get; set; }
        public string Identifier { get; set; }
        #region Props
        public virtual bool DoesAgree { get; set; }
        #endregion
        #region Events
        public event EventHandler<bool> MyToggled;
        public event EventHandler MyTapped;
        #endregion
        #region Methods
        /// <summary>
        /// Re-raises the toggle with this control as sender and the checked value as argument; it
        /// does nothing when no handler is subscribed.
        /// </summary>
        protected void Switch_OnToggled_Changed(object sender, bool isChecked)
        {
            if (MyToggled != null)
            {
                MyToggled(this, isChecked);
            }
        }

        protected void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            if (MyTapped != null)
            {
                MyTapped(this, EventArgs.Empty);
            }
        }
        #endregion
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAgreeSwitch : MyAgreeSwitchXaml
    {
        /// <summary>
        /// Defaults to false; the change callback sets SwitchAgree.IsChecked, so a bound value
        /// reaches the checkbox.
        /// </summary>
        public static readonly BindableProperty DoesAgreeProperty =
            BindableProperty.Create("DoesAgree", typeof(bool),
                typeof(MyAgreeSwitch), false, BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) =>
                {
                    MyAgreeSwitch myAgreeSwitch = bindable as MyAgreeSwitch;
                    myAgreeSwitch.SwitchAgree.IsChecked = (bool)newValue;
                });

        #region Ctor
        public MyAgreeSwitch(string identifier, string text)
        {
            InitializeComponent();
            Identifier = identifier;
            // The text goes straight to SwitchAgree.Text; the Text property from the base class
            // stays unset here.
            SwitchAgree.Text = text;
        }
        #endregion
        #region Props
        /// <summary>
        /// Overrides the base auto-property so reads and writes go through the bindable property
        /// store and trigger its callback.
        /// </summary>
        public override bool DoesAgree
        {
            get { return (bool)GetValue(DoesAgreeProperty); }
            set { SetValue(DoesAgreeProperty, value); }
        }
        #endregion
    }
}
