/*
 * One login bonus reward row holding day, item code and amount; its item master is looked up from
 * MasterVO.Instance on each read.
 */
using System;
namespace  Jalriren.VO
{
	/// <summary>ログインボーナスアイテムマスターVO</summary>
	[Serializable]
	public class LoginBonusItemMasterVO
	{
		public int day;
		public int item_code;
		public int amount;
		public ItemMasterVO item_master { get {return MasterVO.Instance.ItemMasterDic[item_code];} }
	}
}
