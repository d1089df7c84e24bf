namespace KnowYourCustomer.Views.Control.LORVARA
{
    /// <summary>
    /// LORVARA's agree switch for a document: the default switch, registered for that brand.
    /// </summary>
    public class LorvaraAgreeSwitch : MyAgreeSwitch
    {
        public LorvaraAgreeSwitch(string identifier, string text) : base(identifier, text)
        {
        }
    }
}
