namespace KnowYourCustomer.Views.Control
{
    /// <summary>
    /// The switch with its text, used where a form field is answered by ticking it.
    /// </summary>
    public class MySwitchText : MySwitch
    {
    }
}
