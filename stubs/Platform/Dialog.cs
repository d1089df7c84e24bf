// Stand-in for the phone's Xamarin.Forms platform (renderers): the native alert, action sheet and prompt
// dialogs that DisplayAlert, DisplayActionSheet and DisplayPromptAsync open on a device.

using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace KnowYourCustomer.Stubs.Platform
{
    /// <summary>The kind of dialog a page asked for.</summary>
    public enum DialogKind
    {
        Alert,
        ActionSheet,
        Prompt,
    }

    /// <summary>
    /// A dialog a page opened, as the user sees it, until it is answered with <see cref="Accept"/>,
    /// <see cref="Dismiss"/>, <see cref="Choose"/> or <see cref="Reply"/>. The answer reaches the page's
    /// awaiting code on the next turn of the dispatcher's queue.
    /// </summary>
    public sealed class Dialog
    {
        private readonly Action<Dialog, object> _answer;

        internal Dialog(DialogKind kind, Page page, string title, string message, string accept, string cancel,
            IEnumerable<string> buttons, string initialValue, Action<Dialog, object> answer)
        {
            Kind = kind;
            Page = page;
            Title = title;
            Message = message;
            AcceptButton = accept;
            CancelButton = cancel;
            Buttons = buttons.Where(b => b != null).ToList();
            InitialValue = initialValue;
            _answer = answer;
        }

        public DialogKind Kind { get; }

        /// <summary>The page that opened the dialog.</summary>
        public Page Page { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>The accept button (alert, prompt); null for a one-button alert and for action sheets.</summary>
        public string AcceptButton { get; }

        /// <summary>The dismissing button; null if there is none.</summary>
        public string CancelButton { get; }

        /// <summary>Every button shown, in order (action sheet: destruction, the buttons, cancel).</summary>
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>The text a prompt starts with.</summary>
        public string InitialValue { get; }

        public bool IsAnswered { get; private set; }

        /// <summary>The answer given: a bool for an alert, the chosen button for an action sheet, the text (or null) for a prompt.</summary>
        public object Answer { get; private set; }

        /// <summary>Presses the accept button: an alert answers true, a prompt its initial text.</summary>
        public void Accept()
        {
            if (Kind == DialogKind.ActionSheet)
            {
                throw new InvalidOperationException("An action sheet has no accept button; use Choose or Dismiss.");
            }
            Give(Kind == DialogKind.Alert ? (object)true : InitialValue ?? "");
        }

        /// <summary>Dismisses: an alert answers false, an action sheet its cancel button, a prompt null.</summary>
        public void Dismiss() => Give(Kind == DialogKind.Alert ? (object)false : Kind == DialogKind.ActionSheet ? CancelButton : null);

        /// <summary>Presses the button with this text.</summary>
        public void Choose(string button)
        {
            if (!Buttons.Contains(button))
            {
                throw new ArgumentException($"{this} has no button '{button}'.", nameof(button));
            }
            if (Kind == DialogKind.ActionSheet)
            {
                Give(button);
            }
            else if (button == AcceptButton)
            {
                Accept();
            }
            else
            {
                Dismiss();
            }
        }

        /// <summary>Types <paramref name="text"/> into a prompt and accepts it.</summary>
        public void Reply(string text)
        {
            if (Kind != DialogKind.Prompt)
            {
                throw new InvalidOperationException($"{this} is not a prompt.");
            }
            Give(text);
        }

        public override string ToString() =>
            $"{Kind} '{Title}': {Message} [{string.Join(", ", Buttons)}]" + (IsAnswered ? $" -> {Answer ?? "null"}" : "");

        private void Give(object answer)
        {
            if (IsAnswered)
            {
                throw new InvalidOperationException($"{this} is already answered.");
            }
            IsAnswered = true;
            Answer = answer;
            _answer(this, answer);
        }
    }
}
