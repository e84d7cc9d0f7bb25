/*
 * Drives one area marker on the world map. SetData stores the area and click callback, then
 * chooses battle, strict-battle or story icons from the area kind and its mission master entry. It
 * picks small or big art from the instant-battle flag and ticks mission clear marks from the
 * player's area record. It also grays every child image except StillBackEffect when the area
 * cannot be entered. OnClick forwards the stored area to the callback, so SetData must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.UI;

namespace Scenes.WorldMap {
	public class AreaPoint : MonoBehaviour {

		private AreaMasterVO _areaMasterVO;

		private System.Action<AreaMasterVO> _onClick;

		[SerializeField]
		private GameObject		_battleIconGO;

		[SerializeField]
		private GameObject		_strictlyBattleIconGO;

		[SerializeField]
		private GameObject		_storyIconParentGO;

		[SerializeField]
		private GameObject		_storyIconGO;

		[SerializeField]
		private GameObject		_stillStoryIconGO;

		[SerializeField]
		private GameObject		_smallIconGO;

		[SerializeField]
		private GameObject		_bigIconGO;

		public void SetData(AreaMasterVO vo, System.Action<AreaMasterVO> onclick) {

			_areaMasterVO = vo;
			_onClick = onclick;

			// Null when the mission code has no master entry, which hides both battle icons below.
			MissionMasterVO masterVo = MasterVO.Instance.MissionMasterDic.ContainsKey(vo.mission_code) ? MasterVO.Instance.MissionMasterDic[vo.mission_code] : null;

			// Kinds 1 and 6 get a battle icon, and the strictly flag picks which of the two shows,
			// so at most one is active.
			_battleIconGO.SetActive((vo.kind == 1 || vo.kind == 6) && masterVo != null && !masterVo.strictly);
			_strictlyBattleIconGO.SetActive((vo.kind == 1 || vo.kind == 6) && masterVo != null && masterVo.strictly);
			_bigIconGO.SetActive(!vo.isInstantBattleArea);
			_smallIconGO.SetActive(vo.isInstantBattleArea);

			SetStoryIcon(vo);

			if (vo.isInstantBattleArea) {

				var regionMaster	= App.core.regionMasterDic[vo.region_code];
				// Region kinds other than MAIN, EVENT and SUB_STORY keep b true, so the button stays disabled.
				bool b				= true;

				if (regionMaster.kind == (int)RegionMasterVO.KIND.MAIN) {
					b = !(App.core.playerVO.current_area_code == vo.code);
				} else if (regionMaster.kind == (int)RegionMasterVO.KIND.EVENT) {
					b = !(App.core.playerVO.current_event_area_code(regionMaster.event_code) == vo.code);
				} else if (regionMaster.kind == (int)RegionMasterVO.KIND.SUB_STORY) {
					b = !(App.core.playerVO.current_sub_story_area_code(regionMaster.sub_story_code) == vo.code);
				}

				var components	= GetComponent<Button>();
				// b is false only when this area is the player's current one for its region kind.
				// For example, current_area_code 12 on area 12 enables the button, and any other
				// area leaves it disabled.
				components.enabled	= !b;
			}

			SetMissionInfo(vo);

			Image[] components_ = transform.GetComponentsInChildren<Image>();
			bool isAble = _areaMasterVO.ableToEnter;

			foreach( Image imgComp in components_) {

				// A null material restores default rendering, and StillBackEffect keeps it even on
				// areas that cannot be entered.
				if( isAble || imgComp.gameObject.name == "StillBackEffect") {

					imgComp.material = null;
				} else {
					
					imgComp.material = SceneLoader.Instance.materials.grayScele;
				}
			}
		}

		/// <summary>
		/// ストーリーアイコンを設定するメソッド
		/// </summary>
		private void SetStoryIcon(AreaMasterVO master) {

			bool isStory	= master.kind == 0;
			bool isStill	= master.still_story.Count != 0;

			_storyIconParentGO.SetActive( isStory );

			_storyIconGO.SetActive(isStory && !isStill);
			_stillStoryIconGO.SetActive( isStory ? isStill : false );
		}

		/// <summary>
		/// ミッションのクリア状況を更新するメソッド
		/// </summary>
		private void SetMissionInfo(AreaMasterVO master) {

			AreaVO vo = App.core.playerVO.areas.Find( areaVO => areaVO.area_code == master.code );

			// With no player record for this area, the clear marks keep whatever state they
			// already had.
			if( vo == null) {
				return;
			}

			if ((master.kind == 1 || master.kind == 6) && MasterVO.Instance.MissionMasterDic.ContainsKey(master.mission_code)) {

				MissionMasterVO missionMaster = MasterVO.Instance.MissionMasterDic[master.mission_code];

				// Slots Mission1 to Mission3 each hold a Clear child, and in strict mode all three
				// show the same all-missions result.
				for (int num = 1; num <= 3; num++) {

					if (missionMaster.strictly) {

						bool isFinished = vo.IsFinishedAllMission();
						var item		= _strictlyBattleIconGO.transform.Find("Mission" + num.ToString()).Find("Clear");
						item.gameObject.SetActive( isFinished );

					} else {

						bool isFinished	= vo.IsFinishedMission( num );
						var item		= _battleIconGO.transform.Find( "Mission" + num.ToString() ).Find( "Clear" );
						item.gameObject.SetActive( isFinished );
					}
				}
			}
		}

		public void OnClick() {

			if (_areaMasterVO.ableToEnter) {
				_onClick(_areaMasterVO);
			}
		}
	}
}
