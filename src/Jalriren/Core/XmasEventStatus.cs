/*
 * Persisted singleton holding decorations applied so far and the last displayed medal total.
 */
using UnityEngine;

namespace Jalriren.Core
{
	public class XmasEventStatus : SavableSingleton<XmasEventStatus>
	{
		// 装飾し終わった個数
		public int decoratedNum = 0;

		// ツリー表示用
		public int prevMedalNum = 0;
	}
}
