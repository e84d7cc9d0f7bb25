using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Fills an enemy's stats panel: HP, tribe and elemental resistances. Each child is looked up
	/// by name on first use, and any that is absent is skipped.
	/// </summary>
	public class EnemyUnitAssignment : MonoBehaviour
	{
		private Text _hpText;
		private Text hpText
		{
			get
			{
				if (_hpText == null)
				{
					GameObject go = transform.FindDeep("HPText");
					if (go != null)
					{
						_hpText = go.GetComponent<Text>();
					}
				}
				return _hpText;
			}
		}

		private Text _tribeText;
		private Text tribeText
		{
			get
			{
				if (_tribeText == null)
				{
					GameObject go = transform.FindDeep("TribeText");
					if (go != null)
					{
						_tribeText = go.GetComponent<Text>();
					}
				}
				return _tribeText;
			}
		}

		private EnemyResistance _resistance;
		private EnemyResistance resistance
		{
			get
			{
				if (_resistance == null)
				{
					GameObject go = transform.FindDeep("EnemyResistance");
					if (go != null)
					{
						_resistance = go.GetComponent<EnemyResistance>();
					}
				}
				return _resistance;
			}
		}

		/// <summary>
		/// HP is shown with comma grouping, e.g. 12345 as 12,345; a tribe with no label shows
		/// nothing.
		/// </summary>
		public void SetData(EnemyUnitMasterVO enemyUnitMasterVO)
		{
			if (hpText != null)
			{
				hpText.text = string.Format("{0:#,0}", enemyUnitMasterVO.max_hp);
			}
			if (tribeText != null)
			{
				string tribe;
				GameInfoVO.TRIBE_KIND_LABEL.TryGetValue(enemyUnitMasterVO.tribe_kind, out tribe);
				tribeText.text = tribe ?? string.Empty;
			}
			if (resistance != null)
			{
				resistance.Initialize(enemyUnitMasterVO);
			}
		}
	}
}
