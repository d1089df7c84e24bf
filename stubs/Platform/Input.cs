// Stand-in for the phone's Xamarin.Forms platform (renderers): the user's touches and typing, as the native
// controls report them to Xamarin.Forms, and finding the controls on the screen.

using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace KnowYourCustomer.Stubs.Platform
{
    public sealed partial class HeadlessPlatform
    {
        /// <summary>Presses and releases a button, as a finger would; throws for a disabled, invisible or hidden button.</summary>
        public void Click(Button button)
        {
            EnsureUsable(button);
            OnMain(() =>
            {
                IButtonController controller = button;
                controller.SendPressed();
                controller.SendReleased();
                controller.SendClicked();
            });
        }

        /// <summary>Taps a view: every TapGestureRecognizer of the view itself (not of its parents) fires.</summary>
        public void Tap(View view)
        {
            EnsureUsable(view);
            List<TapGestureRecognizer> taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
            {
                throw new InvalidOperationException($"{view.GetType().Name} has no TapGestureRecognizer to tap.");
            }
            OnMain(() => taps.ForEach(tap => tap.SendTapped(view)));
        }

        /// <summary>Types <paramref name="text"/> into an Entry or Editor, replacing its text, as the keyboard does: the view takes the focus, then leaves it (the keyboard's Done).</summary>
        public void EnterText(InputView view, string text)
        {
            EnsureUsable(view);
            OnMain(() =>
            {
                view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                view.SetValueFromRenderer(InputView.TextProperty, text);
                view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        /// <summary>The element with this x:Name on the current page (its name scope, then nested ones, such as a XAML ContentView's); throws if there is none.</summary>
        public T Find<T>(string name) where T : class
        {
            Page page = CurrentPage ?? throw new InvalidOperationException("No page is shown.");
            foreach (Element element in new[] { page }.Concat(((IElementController)page).Descendants()))
            {
                if (NameScope.GetNameScope(element)?.FindByName(name) is T found)
                {
                    return found;
                }
            }
            throw new InvalidOperationException($"No {typeof(T).Name} named '{name}' on {Describe(page)}.");
        }

        /// <summary>The current page's descendants of type <typeparamref name="T"/> that match <paramref name="predicate"/>, in tree order.</summary>
        public IReadOnlyList<T> FindAll<T>(Func<T, bool> predicate = null)
        {
            Page page = CurrentPage ?? throw new InvalidOperationException("No page is shown.");
            return ((IElementController)page).Descendants().OfType<T>().Where(predicate ?? (_ => true)).ToList();
        }

        /// <summary>Throws unless the element is enabled, it and its ancestors are visible, and it is on a visible page.</summary>
        private void EnsureUsable(VisualElement element)
        {
            string what = $"{element.GetType().Name} '{element.AutomationId ?? (element as Button)?.Text}'";
            if (!element.IsEnabled)
            {
                throw new InvalidOperationException($"{what} is disabled.");
            }
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                {
                    throw new InvalidOperationException($"{what} is not visible.");
                }
                if (e is Page page)
                {
                    if (!VisiblePages.Contains(page))
                    {
                        throw new InvalidOperationException($"{what} is on {Describe(page)}, which is not shown.");
                    }
                    return;
                }
            }
            throw new InvalidOperationException($"{what} is not on any page.");
        }
    }
}
