namespace KnowYourCustomer.Views.Control {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryDisabled : KnowYourCustomer.Views.Control.MyValidationEntryBase {
        
        public MyValidationEntryDisabled() {
            this.InitializeComponent();
        }

        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(MyValidationEntryDisabled), default(string), BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate(( bindable,  oldValue,  newValue) => {
            ((MyValidationEntryDisabled)bindable).MyValidationEntryValue.Title = (string)newValue;
        }), null, null, null);
        
        public override string Title { 
            set {
                SetValue(TitleProperty, value);
            }
            get {
                return (string)GetValue(TitleProperty);
            }
        }
        
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MyValidationEntryDisabled), default(string), BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(( bindable,  oldValue,  newValue) => {
            ((MyValidationEntryDisabled)bindable).MyValidationEntryValue.Text = (string)newValue;
            ((MyValidationEntryDisabled)bindable).MyFrameEntryDisplay.Text = (string)newValue;
        }), null, null, null);
        
        public override string Text { 
            set {
                SetValue(TextProperty, value);
            }
            get {
                return (string)GetValue(TextProperty);
            }
        }
        
        public override void AddBehaviour(KnowYourCustomer.Infrastructure.Behaviors.ValidationEntryBaseBehavior behavior) {
        }
        
        public override void AttacValueChangeEvent(System.EventHandler<Xamarin.Forms.TextChangedEventArgs> handler) {
        }
    }
}
