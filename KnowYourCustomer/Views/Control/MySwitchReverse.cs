namespace KnowYourCustomer.Views.Control
{
    /// <summary>
    /// The switch of a reversed yes/no field; its owner stores the opposite of the tick.
    /// </summary>
    public class MySwitchReverse : MySwitch
    {
    }
}
