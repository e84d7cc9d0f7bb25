using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// プレイヤーのクエスト進行状況。status 1:挑戦中 2:達成（報酬受け取り可）
	/// </summary>
	public class QuestVO
	{
		public int id;
		public int quest_code;
		public int status;
		public int kind_amount;		//現在の達成数

		/// <summary>Throws if quest_code is not in questMasters.</summary>
		public QuestMasterVO master { get { return App.core.questMasters[quest_code]; } }
	}
}
