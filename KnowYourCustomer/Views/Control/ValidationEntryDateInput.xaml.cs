/*
 * A date field control in which the user types into a visible entry (EntryDate) and a hidden value
 * entry holds the value that validation behaviours see. Typed text is reduced to digits and
 * slashes, then checked as day/month/year. A valid date is stored through Date, which reformats it
 * with DateTimeHelper. An invalid date clears the stored value and flags an error. Title and Text
 * forward to the value entry. The server validator runs when EntryDate loses focus.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ValidationEntryDateInput : MyValidationEntryBase {
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(
      "Title", typeof(string), typeof(ValidationEntryDateInput), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
      {
        ValidationEntryDateInput validationEntryDateInput = (ValidationEntryDateInput)bindable;
        validationEntryDateInput.MyValidationEntryValue.Title = (string)newValue;
      });

    public override string Title {
      set {
        SetValue(TitleProperty, value);
      }
      get {
        return (string)GetValue(TitleProperty);
      }
    }

    public static readonly BindableProperty TextProperty = BindableProperty.Create(
      "Text", typeof(string), typeof(ValidationEntryDateInput), null, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
      {
        ValidationEntryDateInput validationEntryDateInput = (ValidationEntryDateInput)bindable;
        validationEntryDateInput.MyValidationEntryValue.Text = (string)newValue;
      });

    public override string Text {
      set {
        SetValue(TextProperty, value);
      }
      get {
        return (string)GetValue(TextProperty);
      }
    }

    /// <summary>
    /// The callback copies a new Date into EntryDate only when the text differs, so a value the
    /// user has just typed is not written back over itself.
    /// </summary>
    public static readonly BindableProperty DateProperty = BindableProperty.Create(
      "Date", typeof(string), typeof(ValidationEntryDateInput), null, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
      {
        ValidationEntryDateInput validationEntry = (ValidationEntryDateInput)bindable;
        Common.XamarinForms.Platform.MyEntry inputControl = validationEntry.EntryDate;
        string text = (string)newValue;
        if (inputControl.Text != text) {
          inputControl.Text = text;
        }
      });

    private const string Spliter = "/";

    public string Date {
      set {
        // Null or empty clears both the bindable Date and the base value. Any other string is
        // parsed and reformatted, so EntryDate may receive text that differs from what was typed,
        // which raises the text-changed handler again.
        if(string.IsNullOrEmpty(value)) {
          SetValue(DateProperty, string.Empty);
          base.SetValue(string.Empty, false);
        } else {
          string finalDate = DateTimeHelper.FormatDate(DateTimeHelper.ToDate(value));
          SetValue(DateProperty, finalDate);
          base.SetValue(finalDate, false);
        }
      }
      get {
        return (string)GetValue(DateProperty);
      }
    }

    public ValidationEntryDateInput() {
      InitializeComponent();
    }

    public override void AddBehaviour(ValidationEntryBaseBehavior behavior) {
      MyValidationEntryValue.Behaviors.Add(behavior);
    }

    public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler) {
      MyValidationEntryValue.MyEntryText.TextChanged += handler;
    }

    /// <summary>
    /// Every external value goes through the Date setter, and isInitial is not used. Date calls
    /// base.SetValue rather than this override, so the two do not recurse.
    /// </summary>
    public override void SetValue(string val, bool isInitial) {
      Date = val;
    }

    /// <summary>
    /// The behaviours sit on the hidden value entry, which never has the focus, so the server
    /// validator runs from here: on first appearance and when the typed date loses the focus.
    /// </summary>
    public override void TryTriggerFieldValidator() {
      foreach(ValidationEntryValidatorBehavior behavior in MyValidationEntryValue.Behaviors.OfType<ValidationEntryValidatorBehavior>()) {
        behavior.TriggerValidate(MyValidationEntryValue.MyEntryText);
      }
    }

    private void EntryDate_OnUnfocused(object sender, FocusEventArgs e) {
      TryTriggerFieldValidator();
    }

    /// <summary>
    /// Empty text clears the error and the stored date. Other text is first cleaned. If cleaning
    /// changed it, the text is written back and validation is left to the handler call that the
    /// write raises.
    /// </summary>
    private void EntryDate_OnTextChanged(object sender, TextChangedEventArgs e) {
      string text = e.NewTextValue;
      if(string.IsNullOrEmpty(text)) {
        HasError = false;
        // The message is cleared here only for optional fields. For mandatory fields, the
        // validation behaviours decide what to show.
        if(!FieldModel.IsMandatory) {
          MyValidationEntryValue.ShowErrorMessage(null);
        }
        Date = string.Empty;
        return;
      }

      string newValue = ProcessInvalidCharacters(text);
      if(text != newValue) {
        EntryDate.Text = newValue;
      } else {
        if(CheckIsValidDate(newValue)) {
          if(!FieldModel.IsMandatory) {
            MyValidationEntryValue.ShowErrorMessage(null);
          }
          Date = newValue;
          EntryDate.TextColor = App.ColorDark;
          HasError = false;
        } else {
          if(!FieldModel.IsMandatory) {
            MyValidationEntryValue.ShowErrorMessage("ValidationInvalidFormat");
          }

          // An invalid date keeps the typed text visible in the danger colour but empties the
          // stored value, so the form never holds a half-typed date.
          base.SetValue(string.Empty, false);
          EntryDate.TextColor = App.ColorDanger;
          HasError = true;
        }
      }
    }

    private string ProcessInvalidCharacters(string str) {
      // Collapses runs of slashes, so "12//05/2020" becomes "12/05/2020" before other characters
      // are stripped.
      str = Regex.Replace(str, "/+", "/");
      // Keeps only digits and '/'. A change here writes back to EntryDate, which raises this
      // handler again with the cleaned text.
      str = Regex.Replace(str, @"[^0-9/]", "");
      return str;
    }

    /// <summary>
    /// Expects day/month/year with a four-digit year. For example, "5/3/2021" passes, while
    /// "5/3/21" fails the year range check.
    /// </summary>
    private bool CheckIsValidDate(string str) {
      if(string.IsNullOrEmpty(str)) {
        return true;
      }

      // A trailing slash is rejected here, because the split with RemoveEmptyEntries below would
      // drop the empty last part. For example, "1/2/2020/" would still yield three parts.
      if(str.EndsWith(Spliter)) {
        return false;
      }

      string[] arrDate = str.Split(new string[] { Spliter }, StringSplitOptions.RemoveEmptyEntries);
      if(arrDate.Length != 3) {
        return false;
      }

      int iDay;
      // A part that fails to parse is left at 0, and the greater-than-zero checks below then
      // reject it.
      int.TryParse(arrDate[0], out iDay);
      int iMonth;
      int.TryParse(arrDate[1], out iMonth);
      int iYear;
      int.TryParse(arrDate[2], out iYear);
      try {
        if(iDay > 0 && iMonth > 0 && iYear >= 1000 && iYear <= 9999) {
          // An impossible date such as "31/04/2020" or month 13 makes the DateTime constructor
          // throw, and the catch turns that into false.
          DateTime date = new DateTime(iYear, iMonth, iDay);
          return (date.Year == iYear && date.Month == iMonth && date.Day == iDay);
        } else {
          return false;
        }
      } catch(Exception) {
        return false;
      }
    }
  }
}
