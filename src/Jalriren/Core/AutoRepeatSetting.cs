/*
 * Persisted singleton holding the auto-repeat count that AutoRepeatSettingWindow reads, edits and
 * saves.
 */
using UnityEngine;

namespace Jalriren.Core
{
	public class AutoRepeatSetting : SavableSingleton<AutoRepeatSetting>
	{
		public int auto_repeat_count;
	}
}
