/*
 * Enumerates three conditions, on emptiness or a boolean value, for removing a field.
 */
namespace TALNEVEX.Mobile.Modules
{
    public enum FormDocumentSpecialFieldAction
    {
        RemoveIfEmpty,
        RemoveIfTrue,
        RemoveIfFalse
    }
}
