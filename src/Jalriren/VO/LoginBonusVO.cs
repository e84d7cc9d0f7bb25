/*
 * Holds one day of a login bonus for the player and whether it can be claimed, false by default;
 * its campaign master is looked up by login_bonus_code on each read.
 */
namespace Jalriren.VO{
	/// <summary>ログインボーナスアイテムのVO</summary>
	public class LoginBonusVO
	{
		/// <summary>ログインボーナス通常時の最大日数</summary>
		public const int NORMAL_MAX_DAYS = 7;
		
		//フィールド
		public int day;
        public int login_bonus_code;
		private bool _canReceive = false;//受け取れるかどうか
		
		//プロパティ	
        public bool canReceive
        {
			get{
				return _canReceive;
			}
			
			set{
				_canReceive = value;
			}
			
        }
		
        public LoginBonusMasterVO master
        {
            get
            {
                return MasterVO.Instance.LoginBonusMasterDic[login_bonus_code];
            }
        }
	}
}
