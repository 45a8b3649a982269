/*
 * Common contract for connection settings that report their kind and a printable description.
 */
namespace Quabedor.Communication
{
	public interface IConnectionInfo
	{
		string ToString();
		CommType CommType{get;}
	}
}
