/*
 * Turns a label's text containing anchor links into tappable spans. ParseLinksInText splits the
 * text into plain and linked parts.
 */
using System;
using System.Linq;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Extensions
{
    public static class LabelExtensions
    {
        /// <summary>
        /// Returns true only when at least one part carries a URI. Otherwise the label is left
        /// untouched, and that includes null or empty text and text without anchors.
        /// </summary>
        public static Boolean ProcessLinkText(this Label textLabel, string newText)
        {
            var links = newText.ParseLinksInText();
            if (links.Any(x => !string.IsNullOrEmpty(x.Value)))
            {
                // Plain Text is cleared so that the label shows only the spans built below.
                textLabel.Text = null;
                textLabel.FormattedText = new FormattedString();
                foreach (var link in links)
                {
                    var span = new Span { Text = link.Key };
                    if (!string.IsNullOrEmpty(link.Value))
                    {
                        span.TextColor = App.ColorPrimary;
                        span.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(async () =>
                            {
                                // Each tap opens the link's URI in a modal preview over the
                                // current main page. The foreach variable is captured per
                                // iteration, so every span opens its own URI.
                                await Application.Current.MainPage.Navigation.
                                    PushModalAsync(new UriPreviewPage(link.Value));
                            })
                        });
                    }

                    textLabel.FormattedText.Spans.Add(span);
                }

                return true;
            }

            return false;
        }
    }
}
