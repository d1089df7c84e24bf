/*
 * Enumerates a field subtype; the default value zero is None.
 */
namespace TALNEVEX.Mobile.Modules
{
    public enum FieldTypeSub
    {
        None,
        ListCheckable
    }
}
