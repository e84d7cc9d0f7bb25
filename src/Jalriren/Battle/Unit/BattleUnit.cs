/*
 * StartMask and StopMask only switch the serialized mask object on and off, so the mask must be
 * assigned in the prefab.
 */
using UnityEngine;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// プレイヤーユニットのプレハブのルート。
	/// ユニット本体（PlayerBattleUnit）を載せるオブジェクトとバフアイコンの置き場を持つ。
	/// </summary>
	public class BattleUnit : MonoBehaviour
	{
		// PlayerBattleUnit を追加するオブジェクト
		public GameObject unitGO;

		// バフアイコンの親
		public GameObject buffParentGO;

		// ターゲットにできない時に重ねるマスク
		[SerializeField] private GameObject maskGO;

		public void StartMask()
		{
			maskGO.SetActive(true);
		}

		public void StopMask()
		{
			maskGO.SetActive(false);
		}
	}
}
