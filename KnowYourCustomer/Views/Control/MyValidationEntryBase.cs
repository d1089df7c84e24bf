/*
 * Base for a form field view that holds a FieldModel and a set of validation behaviors, with
 * subclasses supplying how behaviors attach and how text changes are observed. SetValue writes a
 * value into both Text and FieldModel.Value, except on an initial load. AddRequiredSymbol and
 * TriggerValidates reach the inner MyValidationEntry through a StackLayout Content and do nothing
 * when Content is some other layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KnowYourCustomer.Infrastructure.Behaviors;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Control
{
    public abstract class MyValidationEntryBase : ContentView
    {
        public abstract void AddBehaviour(ValidationEntryBaseBehavior behavior);

        public abstract void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler);

        public virtual string Text { get; set; }

        public virtual string Title { get; set; }

        public virtual string Description { get; set; }

        public FormDataFieldModel FieldModel { get; set; }

        public bool HasError { get; set; }

        public bool IsReadonly { get; set; }

        /// <summary>
        /// TriggerValidates runs every behavior in this list; nothing in this class adds to it.
        /// </summary>
        public IList<ValidationEntryBaseBehavior> ValidationEntryBaseBehaviors = new List<ValidationEntryBaseBehavior>();

        public virtual void TryTriggerFieldValidator()
        {
        }

        public virtual void Refresh(string key)
        {
        }

        public virtual void SetValue(string val, bool isInitial)
        {
            // On an initial load nothing is written, so Text and FieldModel.Value stay as they
            // were; any other call needs FieldModel to be set first.
            if (!isInitial)
            {
                Text = val;
                FieldModel.Value = val;
            }
        }

        public virtual string TryGetCustomizedError()
        {
            return null;
        }

        public virtual void AddRequiredSymbol()
        {
            var stackLayout = Content as StackLayout;
            var entry = stackLayout?.Children.FirstOrDefault(x => x is MyValidationEntry) as MyValidationEntry;
            entry?.AddRequiredSymbol();
        }

        public void TriggerValidates()
        {
            var stackLayout = Content as StackLayout;
            if (stackLayout != null)
            {
                // A MyValidationEntry validates its own text; any other subclass uses the first
                // MyValidationEntry child of its StackLayout.
                var validationEntry = this as MyValidationEntry ?? stackLayout.Children.FirstOrDefault(x => x is MyValidationEntry) as MyValidationEntry;
                if (validationEntry != null)
                {
                    foreach (var behavior in ValidationEntryBaseBehaviors)
                    {
                        behavior.TriggerValidate(validationEntry.MyEntryText);
                    }
                }
            }
        }

    }
}
