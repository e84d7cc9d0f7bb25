/*
 * Guild invitation linking a guild, its sender and its recipient.
 */
namespace Jalriren.VO
{
	public class GuildInitationVO
	{
		public int guild_id;
		public int recipient_id;
		public int sender_id;
	}
}
