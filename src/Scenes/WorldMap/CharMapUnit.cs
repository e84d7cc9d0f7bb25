/*
 * Fills one character map cell from a RegionVO. The cell shows a face icon without rarity stars,
 * the unit name, the katagami count, a frame and three counter icons based on enterable_count, and
 * a reward badge. The region is kept in the public _regionVO so the scroll view's click listener
 * can pass it on. If the region has no unit, an error is logged and the cell is left unfilled.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalriren.VO;
using Jalriren.Core;
using UnityEngine.UI;
using System.Linq;
using Scenes.Shared;

namespace Scenes.WorldMap
{
	public class CharMapUnit : MonoBehaviour
	{
		[SerializeField]
		UnitFaceIcon _unitFaceIcon;

		[SerializeField]
		Text _jobNameText;

		[SerializeField]
		Text _katagamiNumText;

		[SerializeField] KatagamiIcon _katagamiIcon;
		[SerializeField] GameObject _badge;

		[SerializeField]
		Image _frame;

		[SerializeField]
		List<RawImage> _counters;

		public RegionVO _regionVO;

		static int MAX_SHIKIHIME_AREA_ENTERABLE_COUNT = 3;

		public void Initialize(RegionVO regionVO)
		{
			_regionVO = regionVO;

			UnitVO unitVO = regionVO.unitVO;

			if (unitVO == null)
			{
				Debug.LogError("指定された式姫を所持してません: shikihime_code=" + regionVO.master.required_shikihime_code);
				return;
			}

			_unitFaceIcon.Initialize(unitVO,0,null);
			// The character map shows no rarity stars on the face.
			var rarityStars = _unitFaceIcon.FindDeep("RarityStars");
			if (rarityStars != null) rarityStars.SetActive(false);

			_jobNameText.text = unitVO.name;

			// With 12 katagami, a required count of 0 shows "12", and a required count of 30 shows
			// "12／30".
			if (unitVO.required_soul_num_to_evolve == 0)
			{
				// 全型紙収集済み or 地底
				_katagamiNumText.text = regionVO.katagami_num.ToString();
			}
			else
			{
				// それ以外
				_katagamiNumText.text = regionVO.katagami_num + "／" + unitVO.required_soul_num_to_evolve;
			}

			// Frame 0 is used when no entries remain, and frame 1 otherwise.
			if (regionVO.enterable_count == 0)
			{
				// 全カウンター分プレイ済み
				_frame.sprite = SceneLoader.Instance.uiAssets._charMapFrame[0];

			}
			else
			{
				_frame.sprite		= SceneLoader.Instance.uiAssets._charMapFrame[1];

			}
			// With enterable_count 2, counters 0 and 1 get icon 1 and counter 2 gets icon 0.
			// _counters needs at least three elements.
			for (int i = 0; i < MAX_SHIKIHIME_AREA_ENTERABLE_COUNT; ++i)
			{                                                        
			    // カウンター
				if (i + 1 > regionVO.enterable_count)
				{
					_counters[i].texture	= SceneLoader.Instance.uiAssets._enterableCounterIcon[0];
				}
				else
				{
					_counters[i].texture	= SceneLoader.Instance.uiAssets._enterableCounterIcon[1];
				}
			                                                        
			}

			_katagamiIcon.Initialize(unitVO);

			// The badge is shown if any area in this region has positive reward_power, can be
			// entered, and has no received reward. An area with no AreaVO record counts as not
			// received.
			if (_badge != null)
			{
				_badge.SetActive(false);
				List<AreaMasterVO> areaMasterDic = App.core.areaMasterDic.Values.Where(x => x.region_code == regionVO.master.code).ToList();
				foreach (var vo in areaMasterDic)
				{
					if (vo.reward_power <= 0) continue;
					if (!vo.ableToEnter) continue;

					AreaVO areaVO = App.core.playerVO.areas.Find(aVO => aVO.area_code == vo.code);
					if (areaVO != null && areaVO.is_received_reward) continue;

					//奥義が手に入るマップ
					_badge.SetActive(true);
				}
			}
		}
	}
}
