/*
 * Pairs a switch with a hidden validation entry so a boolean can be validated as text, with the
 * two kept in opposite sense. Title feeds the switch label, Value the switch's checked state, and
 * Text the entry. Validation behaviors and text-change handlers attach to the entry, so the Value
 * setter and SetValue(string) keep its text in step with the switch.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryBoolReverse : MyValidationEntryBase
    {
        /// <summary>
        /// Title is one-way: changes flow only into the switch label.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: nameof(Title), returnType: typeof(string), declaringType: typeof(MyValidationEntryBoolReverse), defaultValue: null,
            propertyChanged: (bindable, oldValue, newValue) => ((MyValidationEntryBoolReverse)bindable).SwitchDisplay.Text = (string)newValue, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: nameof(Text), returnType: typeof(string), declaringType: typeof(MyValidationEntryBoolReverse), defaultValue: null,
            propertyChanged: (bindable, oldValue, newValue) => ((MyValidationEntryBoolReverse)bindable).MyValidationEntryValue.Text = (string)newValue, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// A binding that sets ValueProperty directly runs only this callback and updates the
        /// switch; the entry text follows only when the Value property setter runs.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(propertyName: nameof(Value), returnType: typeof(bool), declaringType: typeof(MyValidationEntryBoolReverse), defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) => ((MyValidationEntryBoolReverse)bindable).SwitchDisplay.IsChecked = (bool)newValue, defaultBindingMode: BindingMode.TwoWay);

        public override string Title
        {
            set { SetValue(TitleProperty, value); }
            get { return (string)GetValue(TitleProperty); }
        }

        public override string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        public bool Value
        {
            set
            {
                SetValue(ValueProperty, value);
                // Text holds the inverse of Value as text so the hidden entry's validation sees
                // the switch state: Value true gives "False".
                Text = (!value).ToString();
            }
            get { return (bool)GetValue(ValueProperty); }
        }

        public MySwitchReverse MyEntryBool
        {
            get { return SwitchDisplay; }
        }

        public MyValidationEntryBoolReverse()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Behaviors go on the entry, so validation judges the inverted text rather than the
        /// switch.
        /// </summary>
        public override void AddBehaviour(Infrastructure.Behaviors.ValidationEntryBaseBehavior behavior)
        {
            MyValidationEntryValue.Behaviors.Add(behavior);
        }

        /// <summary>
        /// The handler is wired to the entry's inner text field, not to the switch.
        /// </summary>
        public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler)
        {
            MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }

        /// <summary>
        /// Stores the inverse of val, so Text ends up matching val: "True" gives Value false and
        /// Text "True". A null or unparseable val leaves parsed false, so Value becomes true and
        /// Text "False".
        /// </summary>
        public override void SetValue(string val, bool isInitial)
        {
            base.SetValue(val, isInitial);
            bool parsed;
            Boolean.TryParse(val, out parsed);

            Value = !parsed;
        }
    }
}
