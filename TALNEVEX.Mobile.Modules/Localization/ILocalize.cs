/*
 * Declares one operation that takes a language string and returns nothing.
 */
namespace TALNEVEX.Mobile.Modules.Localization
{
	public interface ILocalize
	{
		void Localize(string language);       
	}
}
