/*
 * Shows or hides the serialized mask object over a large enemy's separately drawn part: StartMask
 * shows it and StopMask hides it.
 */
using UnityEngine;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// 大型の敵のプレハブに付く部品。本体（EnemyBattleUnit）と別に描かれる部分のマスクを受け持つ。
	/// </summary>
	public class LargeEnemyBattleUnit : MonoBehaviour
	{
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
