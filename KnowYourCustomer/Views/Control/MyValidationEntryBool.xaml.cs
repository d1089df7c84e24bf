/*
 * Presents a boolean input as a switch backed by a text validation entry. Assigning Value checks
 * the switch through ValueProperty's callback and writes "True" or "False" into Text. Text's
 * callback then copies that string into the inner entry, where added behaviours and attached
 * TextChanged handlers see it. SetValue(string, bool) is the string entry point: it lets the base
 * class act first, then parses the string and assigns Value.
 */
using KnowYourCustomer.Infrastructure.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryBool : MyValidationEntryBase
    {
        public MyValidationEntryBool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The title is the switch's label; each new value is copied to SwitchDisplay.Text.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
         nameof(Title),
         typeof(string),
         typeof(MyValidationEntryBool),
         default(string),
         defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, oldValue, newValue) =>
         {
             ((MyValidationEntryBool)bindable).SwitchDisplay.Text = (string)newValue;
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
        /// Text carries the string form of the flag, mirrored into the inner entry so validation
        /// runs on that string.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(MyValidationEntryBool),
            default(string),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((MyValidationEntryBool)bindable).MyValidationEntryValue.Text = (string)newValue;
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
            typeof(MyValidationEntryBool),
            default(bool),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((MyValidationEntryBool)bindable).SwitchDisplay.IsChecked = (bool)newValue;
            });
        public bool Value
        {
            set
            {
                SetValue(ValueProperty, value);
                // Keeps Text in step with the flag: true gives "True" and false gives "False".
                // Bindings on ValueProperty call SetValue directly and skip this setter, so only
                // assignments through this property refresh Text.
                this.Text = value.ToString();
            }
            get
            {
                return (bool)GetValue(ValueProperty);
            }
        }

        /// <summary>
        /// Hands callers the switch itself, for example to read IsChecked or hook its events.
        /// </summary>
        public MySwitch MyEntryBool
        {
            get
            {
                return this.SwitchDisplay;
            }
        }


        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            // Behaviours go on the inner entry rather than the switch, so they validate the text
            // form of the value.
            this.MyValidationEntryValue.Behaviors.Add(behavior);
        }

        public override void AttacValueChangeEvent(System.EventHandler<TextChangedEventArgs> handler)
        {
            this.MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }

        public override void SetValue(string val, bool isInitial)
        {
            base.SetValue(val, isInitial);
            bool newVal;
            // TryParse ignores case and surrounding white space. Input it rejects, such as null,
            // "" or "yes", leaves newVal false, which unchecks the switch and sets Text to
            // "False". An input of "true" gives "True".
            bool.TryParse(val, out newVal);
            this.Value = newVal;
        }
    }
}
