/*
 * Presents a boolean input as a switch whose label and text entry share one title, with the flag
 * also kept as text in a validation entry. Assigning Value checks the switch through
 * ValueProperty's callback and writes "True" or "False" into Text, which the Text callback copies
 * into the inner entry. Behaviours added here and TextChanged handlers attached here act on that
 * inner entry. SetValue(string, bool) lets the base class act, then parses the string into Value.
 */
using KnowYourCustomer.Infrastructure.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryBoolText : MyValidationEntryBase
	{
		public MyValidationEntryBoolText()
		{
            InitializeComponent();
		}

        /// <summary>
        /// A title change is pushed to two places, the inner entry's Title and the switch's label,
        /// so both always show the same caption.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
         nameof(Title),
         typeof(string),
         typeof(MyValidationEntryBoolText),
         default(string),
         defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, oldValue, newValue) =>
         {
             ((MyValidationEntryBoolText)bindable).MyValidationEntryValue.Title = (string)newValue;
             ((MyValidationEntryBoolText)bindable).SwitchDisplay.Text = (string)newValue;
         });
        public override string Title
        {
            set
            {
                SetValue(TitleProperty, value);
            }
            get
            {
                return (string)GetValue(TitleProperty);
            }
        }

        /// <summary>
        /// Text is the string form of the flag; its callback writes it into the inner entry that
        /// validation reads.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(MyValidationEntryBoolText),
            default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((MyValidationEntryBoolText)bindable).MyValidationEntryValue.Text = (string)newValue;               
            });
        public override string Text
        {
            set
            {
                SetValue(TextProperty, value);
            }
            get
            {
                return (string)GetValue(TextProperty);
            }
        }


        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
           nameof(Value),
           typeof(bool),
           typeof(MyValidationEntryBoolText),
           default(bool),
           defaultBindingMode: BindingMode.OneWay,
           propertyChanged: (bindable, oldValue, newValue) =>
           {
               ((MyValidationEntryBoolText)bindable).SwitchDisplay.IsChecked = (bool)newValue;
           });
        public bool Value
        {
            set
            {
                SetValue(ValueProperty, value);
                // Converts the flag to "True" or "False" for Text. Bindings targeting
                // ValueProperty bypass this setter, so only direct assignments update Text.
                this.Text = value.ToString();
            }
            get
            {
                return (bool)GetValue(ValueProperty);
            }
        }

        /// <summary>
        /// Returns the switch control, typed as MySwitchText, so callers can reach its own members.
        /// </summary>
        public MySwitchText MyEntryBool
        {
            get
            {
                return this.SwitchDisplay;
            }
        }


        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            // The behaviour attaches to the inner entry, so it judges the "True"/"False" string,
            // not the switch state.
            this.MyValidationEntryValue.Behaviors.Add(behavior);
        }

        public override void AttacValueChangeEvent(System.EventHandler<TextChangedEventArgs> handler)
        {
            // Handlers fire on text changes of the nested entry, including each change made by
            // assigning Value.
            this.MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }

        public override void SetValue(string val, bool isInitial)
        {
            base.SetValue(val, isInitial);
            bool newVal;
            // Parsing ignores case and outer white space; rejected input like null or "1" yields
            // false, so the switch turns off and Text becomes "False".
            bool.TryParse(val, out newVal);
            this.Value = newVal;
        }
    }
}
