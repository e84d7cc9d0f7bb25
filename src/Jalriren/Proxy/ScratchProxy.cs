/*
 * Empty BaseProxy subclass with only a parameterless constructor and no requests.
 */
namespace Jalriren.Proxy
{
	public class ScratchProxy : BaseProxy
	{
		public ScratchProxy()
		{
		}
	}
}
