/*
 * Empty BaseProxy subclass that adds no requests or state of its own.
 */
namespace Jalriren.Proxy
{
	public class GuildRankingProxy : BaseProxy
	{
		public GuildRankingProxy()
		{
		}
	}
}
