/*
 * Builds three ActionButton slots for one unit at fixed positions and shows at most one ailment
 * indicator per frame. Init destroys any earlier buttons and creates a skill button for each
 * ability in active_abilities, with empty buttons for missing slots. Update picks the indicator
 * and pushes the silence state to every button. The switch-buff handlers find the button whose
 * ability kind matches the buff, then the button to change, and swap or restore its skill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Jalriren.Battle;
using Jalriren.VO;
using Jalriren.Util;
using Jalriren.Core;
using Jalriren.Battle.UI;

namespace Jalriren.Battle.UI
{
	public class ActionPanel : MonoBehaviour
	{
		/// <summary>
		/// アクションボタンコンテナ
		/// </summary>
		[SerializeField] private GameObject buttonGroup;
		[SerializeField] private GameObject berserkerGO;
		[SerializeField] private GameObject stunGO;
		[SerializeField] private GameObject frozenGO;
		[SerializeField] private GameObject sleepGO;

		// ユニット情報
		private UnitVO _unitVO;
		// アクションボタンのリストを管理
		private List<ActionButton> _actionButtonList;
		// ボタ数最大
		private const int MAX_SLOT_NUM = 3;
		// アイコンの位置
		private readonly Dictionary<int, Vector2> _indexToIconAnchoredPos = new Dictionary<int, Vector2>
		{
			{0, new Vector2(0, 70)},
			{1, new Vector2(-80, -20)},
			{2, new Vector2(80, -20)},
		}; 

		public UnitVO unitVO { get { return _unitVO; } }

		/// <summary>
		/// The list is created here so it exists before any Init or Update call.
		/// </summary>
		public ActionPanel()
		{
			_actionButtonList = new List<ActionButton>();
		}

		public void Init(BattleUIManager a_battleUIManager, UnitVO a_unitVO)
		{
			_unitVO = a_unitVO;

			// アクションボタンの削除
			if (_unitVO.active_abilities == null)
			{
				return;
			}

			if (_actionButtonList.Any())
			{
				_actionButtonList.ForEach(button => Destroy(button.gameObject));
				_actionButtonList.Clear();
			}
			else
			{
				// Capacity is set only for the first build; later builds reuse the cleared list.
				_actionButtonList.Capacity = MAX_SLOT_NUM;
			}
			// アクションボタンの再生成
			for (var j = 0; j < MAX_SLOT_NUM; j++)
			{
				ActiveAbilityVO _activeAbilityVO = null;
				if (_unitVO.active_abilities.Count > j)
				{
					_activeAbilityVO = _unitVO.active_abilities[j];
				}
				if (_activeAbilityVO != null)
				{
					_actionButtonList.Add(BuildActionButton(a_battleUIManager, this, _unitVO, _activeAbilityVO, j));
				}
				else
				{
					_actionButtonList.Add(BuildEmptyButton(a_battleUIManager, this, j));
				}
			}

		}

		/// <summary>
		/// 更新
		/// </summary>
		void Update()
		{
			// Runs before Init too; the null check in UpdateStatus covers that case.
			UpdateStatus(_unitVO);
		}

		/// <summary>
		/// ステータスの更新
		/// </summary>
		/// <param name="a_unitVO"></param>
		private void UpdateStatus(UnitVO a_unitVO)
		{
			if (a_unitVO == null)
			{
				return;
			}

			// Only one ailment indicator is chosen per frame in this priority, and silence shows
			// only when no stronger ailment applies.
			if (a_unitVO.hasBerserker)
			{
				// Berserker outranks stun, frozen, sleep and silence; silence shows only when no
				// stronger ailment applies.
				SetActiveGO(berserkerGO, true);
				SetSilenceActive(false);
				SetActiveGO(stunGO, false);
				SetActiveGO(frozenGO, false);
				SetActiveGO(sleepGO, false);
			}
			else if (a_unitVO.hasStun)
			{
				SetActiveGO(berserkerGO, false);
				SetSilenceActive(false);
				SetActiveGO(stunGO, true);
				SetActiveGO(frozenGO, false);
				SetActiveGO(sleepGO, false);
			}
			else if (a_unitVO.hasFrozen)
			{
				SetActiveGO(berserkerGO, false);
		        SetSilenceActive(false);
				SetActiveGO(stunGO, false);
				SetActiveGO(frozenGO, true);
				SetActiveGO(sleepGO, false);
			}
			else if (a_unitVO.hasSleep)
			{
				SetActiveGO(berserkerGO, false);
		        SetSilenceActive(false);
				SetActiveGO(stunGO, false);
				SetActiveGO(frozenGO, false);
				SetActiveGO(sleepGO, true);
			}
			else if(a_unitVO.hasSilence)
			{
				SetActiveGO(berserkerGO, false);
				SetSilenceActive(true);
				SetActiveGO(stunGO, false);
				SetActiveGO(frozenGO, false);
				SetActiveGO(sleepGO, false);
			}
			else
			{
				SetActiveGO(berserkerGO, false);
				SetSilenceActive(false);
				SetActiveGO(stunGO, false);
				SetActiveGO(frozenGO, false);
				SetActiveGO(sleepGO, false);
			}
		}

		private void SetActiveGO(GameObject go,bool flag)
		{
			// The state is toggled only when it changes.
			if(go.activeSelf != flag){
				go.SetActive(flag);
			}
		}
		
		private void SetSilenceActive(bool flag)
		{
			foreach (ActionButton item in _actionButtonList)
			{
		       item.SetSilenceActive(flag);
			}
		}

		/// <summary>
		/// ボタンを構築
		/// </summary>
		/// <param name="index"></param>
		private ActionButton BuildEmptyButton(BattleUIManager manager, ActionPanel a_actionPanel, int index)
		{
			GameObject _go = Instantiate(manager.panelManager.prefabActionButton);

			ActionButton _actionButton = _go.GetComponent<ActionButton>();
			_actionButton.transform.SetParent(buttonGroup.transform, false);

			// With a null unit and skill the button stays empty and inert.
			_actionButton.Init(manager, null, null);

			// A slot index without an entry sits at the origin; indices 0 to 2 all have entries.
			if (_indexToIconAnchoredPos.Keys.Contains(index))
			{
				(_actionButton.transform as RectTransform).anchoredPosition =_indexToIconAnchoredPos[index];
			}
			else
			{
				(_actionButton.transform as RectTransform).anchoredPosition = Vector2.zero;
			}
			
			return _actionButton;
		}

		public ActionButton BuildActionButton(BattleUIManager manager, ActionPanel a_actionPanel, UnitVO unitVO, ActiveAbilityVO activeAbilityVO, int index)
		{
			var _actionButton = Instantiate(manager.panelManager.prefabActionButton).GetComponent<ActionButton>();
			_actionButton.Init(manager, unitVO, activeAbilityVO);
			_actionButton.transform.SetParent(buttonGroup.transform, false);

			if (_indexToIconAnchoredPos.Keys.Contains(index))
			{
				(_actionButton.transform as RectTransform).anchoredPosition =_indexToIconAnchoredPos[index];
			}
			else
			{
				(_actionButton.transform as RectTransform).anchoredPosition = Vector2.zero;
			}


			return _actionButton;
		}

		public void RemoveMaskIcons()
		{
			// Clearing maskEnable lets each button return to its reason-based look on its next
			// Update.
			_actionButtonList.ForEach(btn => {
				btn.maskEnable = false;
			});
		}

		public void OnStartSwitchBuff(BattleInfo.Buff buff)
		{
			// The source is the first button whose ability kind equals the buff's. The target is
			// the first button whose code appears in the source's switch_target_codes, and it
			// takes on switch_destination_code with recast and MP copied from the buff.
			ActionButton switchActionButton = _actionButtonList.FirstOrDefault(a => a.activeAbilityVO != null && a.activeAbilityVO.ability_kind == buff.ability_kind);
			if(switchActionButton == null) { return; }

			ActionButton targetButton =  _actionButtonList.FirstOrDefault(a => a.activeAbilityVO != null && switchActionButton.activeAbilityVO.switch_target_codes.Contains(a.activeAbilityVO.code));
			if(targetButton == null) { return; }

			targetButton.SwitchActiveAbility(switchActionButton.activeAbilityVO.switch_destination_code, buff.switched_ability);
		}

		public void OnEndSwitchBuff(BattleInfo.Buff buff)
		{
			ActionButton switchActionButton = _actionButtonList.FirstOrDefault(a => a.activeAbilityVO != null && a.activeAbilityVO.ability_kind == buff.ability_kind);
			if(switchActionButton == null) { return; }

			// After a switch the target's code is the destination code, so the target is found by
			// that code.
			ActionButton targetButton =  _actionButtonList.FirstOrDefault(a => a.activeAbilityVO != null && a.activeAbilityVO.code == switchActionButton.activeAbilityVO.switch_destination_code);
			if(targetButton == null) { return; }

			targetButton.ReturnSwitchedActiveAbility(buff.switched_ability);
		}

		public void ReturnAllSwitchedSkill()
		{
			// Buttons never switched ignore the call; restored ones get recast 0 and their base
			// mp.
			_actionButtonList.ForEach(a => a.ReturnSwitchedActiveAbility());
		}
	}
}
