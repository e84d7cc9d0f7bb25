/*
 * One player's guild membership; GuildVO counts OWNER as admin too.
 */
namespace Jalriren.VO
{	
	public class GuildMemberVO : object
	{

		public PlayerVOBase player_vo;

        // Role types
		public const int OWNER = 1;
		public const int ADMIN = 2;
		public const int MEMBER = 3;

        // Role values
		public int role;
    }
}
