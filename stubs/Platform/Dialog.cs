// Stand-in for the phone's Xamarin.Forms platform (renderers): the native alert dialog that DisplayAlert
// opens on a device.

using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace KnowYourCustomer.Stubs.Platform
{
    /// <summary>
    /// An alert a page opened, as the user sees it, until it is answered with <see cref="Accept"/> or
    /// <see cref="Dismiss"/>. The answer reaches the page's awaiting code on the next turn of the dispatcher's queue.
    /// </summary>
    public sealed class Dialog
    {
        private readonly Action<Dialog, bool> _answer;

        internal Dialog(Page page, string title, string message,
            IEnumerable<string> buttons, Action<Dialog, bool> answer)
        {
            Page = page;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            _answer = answer;
        }

        /// <summary>The page that opened the dialog.</summary>
        public Page Page { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>Every button shown, in order.</summary>
        public IReadOnlyList<string> Buttons { get; }

        public bool IsAnswered { get; private set; }

        /// <summary>The answer given: true for the accept button.</summary>
        public bool Answer { get; private set; }

        /// <summary>Presses the accept button.</summary>
        public void Accept() => Give(true);

        /// <summary>Dismisses.</summary>
        public void Dismiss() => Give(false);

        public override string ToString() =>
            $"Alert '{Title}': {Message} [{string.Join(", ", Buttons)}]" + (IsAnswered ? $" -> {Answer}" : "");

        private void Give(bool answer)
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
