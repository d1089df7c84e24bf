/*
 * The states a module can report: start, success, fail, in progress.
 */
namespace KnowYourCustomer.Models
{
    public enum ModuleStatusType
    {
        Start,
        Success,
        Fail,
        InProgress
    }
}
