/*
 * A labeled text input control that wraps an inner Entry with a title, an optional description, an
 * optional prefix tag, a validation message and a required-field marker. Each bindable property's
 * change callback pushes the new value into a named XAML element, such as LabelTitle, LabelTag or
 * EntryText. The text-changed handler copies what the user types back into Text. The Title
 * callback records whether the title was rendered as link text, and AddRequiredSymbol reads that
 * flag, so the symbol should be added after Title is set. Validation runs on demand by handing the
 * inner entry to the first validator behavior.
 */
using System;
using System.Windows.Input;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Infrastructure.Behaviors;
using KnowYourCustomer.Infrastructure.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntry : MyValidationEntryBase
    {
        #region Fields
        /// <summary>
        /// Set by the Title callback when ProcessLinkText rendered the title. AddRequiredSymbol
        /// then appends the symbol as a span on LabelTitle's formatted text instead of using the
        /// dedicated span. Nothing here sets it back to false.
        /// </summary>
        private bool _isTitleContainsLink;

        #endregion

        #region Constructor

        public MyValidationEntry()
        {
            this.InitializeComponent();

            // Under Android material style, the tag label's margin is removed.
            if (Toolkit.IsAndroidMaterialStyle)
            {
                this.LabelTag.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML elements exist before EntryText is
        /// configured.
        /// </summary>
        public MyValidationEntry(bool isNumber) : this()
        {
            if (isNumber)
            {
                this.EntryText.Keyboard = Keyboard.Numeric;
                this.EntryText.IsNumber = true;
            }
        }

        #endregion

        #region Property

        #region Title

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            "Title",
            typeof(string),
            typeof(MyValidationEntry),
            default(string),
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                var myValidationEntry = (MyValidationEntry)bindable;

                var title = (string)newvalue;

                // When ProcessLinkText handles the title, the colon-splitting layout below is
                // skipped entirely.
                if (myValidationEntry.LabelTitle.ProcessLinkText(title))
                {
                    myValidationEntry._isTitleContainsLink = true;
                }
                else
                {
                    #region Assign title, handle span text

                    string span2Text = null;
                    if (String.IsNullOrEmpty(title) == false)
                    {
                        var indexOfColon = title.IndexOf(':');

                        string span1Text;
                        // The title is split after its first colon, so "Name: (optional)" gives
                        // "Name:" and " (optional)". A title with no colon, or one whose first
                        // colon is its last character (such as "Name:"), stays whole in the first
                        // span, and the second span is cleared to null.
                        if (indexOfColon < 0 || indexOfColon == (title.Length - 1))
                        {
                            span1Text = title;
                        }
                        else
                        {
                            span1Text = title.Substring(0, indexOfColon + 1);
                            span2Text = title.Substring(indexOfColon + 1);
                        }

                        myValidationEntry.LabelTitleSpanText.Text = span1Text;
                        myValidationEntry.LabelTitleSpanText2.Text = span2Text;
                    }
                    else
                    {
                        // Only the first span is reset here, so the second span keeps any earlier
                        // text. The whole label is hidden just below in this case anyway.
                        myValidationEntry.LabelTitleSpanText.Text = title;
                    }

                    #endregion
                }
                
                // This applies to link titles as well, so a null or empty title always hides
                // LabelTitle.
                myValidationEntry.LabelTitle.IsVisible = !String.IsNullOrEmpty(title);
            });

        public override string Title
        {
            set { SetValue(TitleProperty, value); }
            get { return (string)GetValue(TitleProperty); }
        }

        #endregion

        #region Description

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            "Description",
            typeof(string),
            typeof(MyValidationEntry),
            default(string),
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                var myValidationEntry = (MyValidationEntry)bindable;

                var description = (string)newvalue;
                myValidationEntry.LabelDescription.Text = description;

                // The description label is shown only for a non-empty description.
                myValidationEntry.LabelDescription.IsVisible = !String.IsNullOrEmpty(description);
            });

        public override string Description
        {
            set { SetValue(DescriptionProperty, value); }
            get { return (string)GetValue(DescriptionProperty); }
        }

        #endregion

        #region Tag

        public static readonly BindableProperty TagProperty = BindableProperty.Create(
            nameof(Tag),
            typeof(string),
            typeof(MyValidationEntry),
            default(string),
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                var myValidationEntry = (MyValidationEntry)bindable;

                var tag = (string)newvalue;
                myValidationEntry.LabelTag.Text = tag;

                if (String.IsNullOrEmpty(tag) == false)
                {
                    // The entry's left padding grows with the tag's length so typed text starts
                    // clear of the tag label. The default label size times 0.80 on Android, or
                    // 0.65 elsewhere, is converted by ToInt32Safe and then multiplied by the
                    // character count. A three-character tag therefore gets three times that
                    // per-character width. Clearing the tag leaves the earlier padding in place.
                    var labelSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));

                    var coefficient = DeviceHelper.IsAndroid() ? 0.80 : 0.65;
                    myValidationEntry.EntryText.PaddingLeft = (labelSize * coefficient).ToInt32Safe() * tag.Length;
                }
            });

        public string Tag
        {
            set { SetValue(TagProperty, value); }
            get { return (string)GetValue(TagProperty); }
        }

        #endregion

        #region Text

        /// <summary>
        /// The default binding mode is TwoWay, so a bound source receives what the user types. The
        /// callback writes the value into EntryText, whose text-changed handler sets Text again.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof (string), typeof (MyValidationEntry), default(string), BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) =>
        {
            var myValidationEntry = (MyValidationEntry) bindable;
            myValidationEntry.EntryText.Text = (string) newvalue;
        });

        public override string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string) GetValue(TextProperty); }
        }

        #endregion

        #region ShowEntryText

        /// <summary>
        /// Defaults to true. It toggles StackLayoutLabel rather than the entry itself.
        /// </summary>
        public static readonly BindableProperty ShowEntryTextProperty = BindableProperty.Create("ShowEntryText", typeof (bool), typeof (MyValidationEntry), true, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
        {
            var myValidationEntry = (MyValidationEntry) bindable;
            myValidationEntry.StackLayoutLabel.IsVisible = (bool)newvalue;
        });

        public bool ShowEntryText
        {
            set { SetValue(ShowEntryTextProperty, value); }
            get { return (bool) GetValue(ShowEntryTextProperty); }
        }

        #endregion

        #region MyEntryText

        /// <summary>
        /// Gives callers direct access to the inner entry.
        /// </summary>
        public Entry MyEntryText
        {
            get { return this.EntryText; }
        }

        #endregion

        #endregion

        #region Public

        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            // The behavior is attached to this control, not to the inner entry.
            Behaviors.Add(behavior);
        }

        public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler)
        {
            // The handler subscribes directly to the inner entry's event, and no matching
            // unsubscribe method exists here.
            this.EntryText.TextChanged += handler;
        }

        private void EntryText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Copies user edits into Text so that two-way bindings see them.
            Text = e.NewTextValue;
        }

        public override void TryTriggerFieldValidator()
        {
            // Requires FieldModel to be set. Nothing runs unless it carries a non-empty validator.
            if(String.IsNullOrEmpty(this.FieldModel.FieldValidator) == false)
            {
                // Only the first ValidationEntryValidatorBehavior found is asked to validate, and
                // it receives the inner entry.
                foreach (var s in this.Behaviors)
                {
                    var behaviour = s as ValidationEntryValidatorBehavior;
                    if (behaviour != null)
                    {
                        behaviour.TriggerValidate(this.EntryText);
                        break;
                    }
                }
            }
        }

        public override void AddRequiredSymbol()
        {
            // If there is no current mobile config, or its symbol is empty, no marker is added.
            var requiredSymbol = ModuleHelper.CurrentMobileConfigDto?.RequiredSymbol;
            
            if (String.IsNullOrEmpty(requiredSymbol) == false)
            {
                // A link title has no dedicated span, so the symbol is appended in the primary
                // color to the title's formatted text.
                if (this._isTitleContainsLink)
                {
                    this.LabelTitle.FormattedText.Spans.Add(new Span
                    {
                        TextColor = App.ColorPrimary,
                        Text = requiredSymbol
                    });
                }
                else if (LabelTitleSpanRequiredSymbol != null)
                {
                    LabelTitleSpanRequiredSymbol.Text = requiredSymbol;
                }
            }
        }

        public void ShowErrorMessage(string errorKey)
        {
            string value = null;

            // A null or empty key clears the validation label; any other key is passed through
            // Translate first.
            if (String.IsNullOrEmpty(errorKey) == false)
            {
                value = errorKey.Translate();
            }

            this.LabelValidation.Text = value;
        }

        #endregion
    }
}
