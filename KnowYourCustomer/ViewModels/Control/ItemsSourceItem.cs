/*
 * Pairs a display text with a separate value string.
 */
namespace KnowYourCustomer.ViewModels.Control
{
    public class ItemsSourceItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
