using System;

namespace Jalriren.VO
{
	/// <summary>
	/// 課金キャンペーン。MasterVOの一覧に置かれるだけで、サーバーからは読み込まれない。
	/// </summary>
	[Serializable]
	public class PaymentCampaignVO
	{
	}
}
