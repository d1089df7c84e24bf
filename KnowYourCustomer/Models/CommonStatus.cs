/*
 * The general states something can be in, from Init to Warning.
 */
namespace KnowYourCustomer.Models
{
    public enum CommonStatus
    {
        Init,
        InProgress,
        Error,
        Success,
        Warning
    }
}
