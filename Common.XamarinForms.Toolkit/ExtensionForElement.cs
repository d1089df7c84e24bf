using Xamarin.Forms;

namespace Common.XamarinForms.Toolkit
{
    /// <summary>
    /// Walks the element tree up and down.
    /// </summary>
    public static class ExtensionForElement
    {
        /// <summary>
        /// The nearest ancestor of type T, not counting the element itself; null when none.
        /// </summary>
        public static T Closest<T>(this Element element) where T : Element
        {
            for (var parent = element?.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is T found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The first descendant of type T, depth first, whose Style is the application resource
        /// named styleName or whose StyleClass lists that name; null when none.
        /// </summary>
        public static T Find<T>(this Layout<View> layout, string styleName) where T : VisualElement
        {
            object style = null;
            Application.Current?.Resources.TryGetValue(styleName, out style);
            return Find<T>(layout, styleName, style as Style);
        }

        private static T Find<T>(Element element, string styleName, Style style) where T : VisualElement
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is T match
                    && ((style != null && match.Style == style) || (match.StyleClass?.Contains(styleName) ?? false)))
                {
                    return match;
                }

                var found = Find<T>(child, styleName, style);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
