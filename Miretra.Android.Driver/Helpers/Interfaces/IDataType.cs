/*
 * Lets list items report a numeric item type.
 */
namespace Miretra.Android.Driver.Helpers.Interfaces {
	public interface IDataType
	{
		int GetItemType();
	}
}
