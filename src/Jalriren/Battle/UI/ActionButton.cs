/*
 * Drives one skill button of a unit's action panel. Init or UpdateActiveAbilityVO binds a skill,
 * picks the blink or wave graphic by ability kind and loads the icon; a null skill leaves an
 * empty, inert button. Each frame Update derives a NoUseReason from the unit and skill, then
 * recolours the MP cost, counts the recast down in left_msec and shows or hides the flush, wave
 * and mask images. SwitchActiveAbility and ReturnSwitchedActiveAbility change the skill's code in
 * place and remember the earlier code in _switchedActiveAbilityCode. Pointer down and up shrink
 * the button and cast to an auto target only while no overlay is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using Jalriren.UI;
using Jalriren.Battle.Unit;
using Jalriren.Battle;
using Jalriren.Battle.UI;
using UnityEngine.EventSystems;
using System;

namespace Jalriren.Battle.UI
{
	/// <summary>
	/// アクションボタン
	/// </summary>
	public class ActionButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public UnityEngine.UI.RawImage icon;
		public UnityEngine.UI.RawImage waveIcon;
		public UnityEngine.UI.RawImage maskImg;
		public UnityEngine.UI.Text mp;
		public UnityEngine.UI.Image flushImage;
		public GameObject silenceGO;

		public UIWaveGraphic uIWaveGraphic;
		public BlinkGraphic blinkGraphic;
		public Material whiteMaterial;
		public GameObject switchEffectPrefab;

		private BattleUIManager _battleUIManager;
		private PanelManager _panelManager;

		private UnitVO _unitVO;
		private ActiveAbilityVO _activeAbilityVO;
		private BattleTarget _battleTarget;
		private Texture2D _iconTexture;

		/// <summary>
		/// 使用スキル条件エラー表示
		/// </summary>
		protected enum NoUseReason
		{
			Enable,            // 使用可能
			AlreadySelected,   // 行動選択済み
			TargetStatus,      // 行動選択対象が不正な状態
			HasSilence,        // 沈黙
			HasStun,           // 気絶
			HasFrozen,         // 凍結
			HasSleep,          // 睡眠
			HasBerserker,      // 狂暴
			NotEnoughMp,       // MP不足
			WaitRecast,        // リキャストタイム中
			Dead,              // 死亡

			InvalidSkill,
			Disable
		}

		/// <summary>
		/// アクションパネルから切り替え中のアクティブスキルコードを参照する
		/// </summary>
		private int _switchedActiveAbilityCode = -1;
		/// <summary>
		/// True for the empty buttons ActionPanel builds with null arguments and after Dispose;
		/// Update and both pointer handlers do nothing then.
		/// </summary>
		private bool isEmpty { get { return _unitVO == null || _activeAbilityVO == null; } }

		public UnitVO unitVO { get { return _unitVO; } }
		public ActiveAbilityVO activeAbilityVO { get { return _activeAbilityVO; } }

		protected bool invalidSkill;
		public bool maskEnable;

		/// <summary>
		/// ボタンの初期化
		/// </summary>
		/// <param name="a_unitVO"></param>
		/// <param name="a_activeAbilityVO"></param>
		public void Init(BattleUIManager manager, UnitVO a_unitVO, ActiveAbilityVO a_activeAbilityVO)
		{
			_battleUIManager = manager;
			_panelManager = manager.panelManager;

			_unitVO = a_unitVO;
			if(a_activeAbilityVO != null) {
				a_activeAbilityVO.Init();
			}
			UpdateActiveAbilityVO(a_activeAbilityVO);
		}

		/// <summary>
		/// スキルボタンのパラメータを更新する
		/// </summary>
		/// <param name="a_activeAbilityVO"></param>
		public void UpdateActiveAbilityVO(ActiveAbilityVO a_activeAbilityVO){
			_activeAbilityVO = a_activeAbilityVO;

			// Heal and buff kinds, found in either list, get the blink graphic with the white
			// material at half alpha; every other kind, and a null skill, gets the wave graphic at
			// full alpha.
			if(a_activeAbilityVO != null && (Array.IndexOf(VO.ActiveAbilityDef.HEAL_ABILITY_KIND_LIST,a_activeAbilityVO.ability_kind ) != -1 || Array.IndexOf(VO.ActiveAbilityDef.BUFF_ABILITY_KIND_LIST,a_activeAbilityVO.ability_kind ) != -1))
			{
				uIWaveGraphic.enabled = false;
				blinkGraphic.enabled = true;

				waveIcon.material = whiteMaterial;
				waveIcon.gameObject.GetComponent<CanvasGroup>().alpha = 0.5f;
				waveIcon.GetRectTransform().localScale = Vector3.one;
			}
			else 
			{
				uIWaveGraphic.enabled = true;
				blinkGraphic.enabled = false;

				waveIcon.material = null;
				waveIcon.gameObject.GetComponent<CanvasGroup>().alpha = 1;
				waveIcon.GetRectTransform().localScale = Vector3.one;
			}

			if (_activeAbilityVO == null)
			{
				InitEmptyButton();
				return;
			}

			flushImage.gameObject.SetActive(false);
			waveIcon.gameObject.SetActive(true);
			// Rebuilt on each skill change so ConfirmInteractable checks targets for the current
			// skill.
			_battleTarget = new BattleTarget(_battleUIManager, _activeAbilityVO, _unitVO);
			mp.gameObject.SetActive(true);

			CheckInvalidSkill();

			// 有効なスキルボタンの初期化
			InitActiveButton();

			Debug.Log ("a_activeAbilityVO.name: " + a_activeAbilityVO.name + "kind:" + a_activeAbilityVO.kind);

			return;
		}

		public void SwitchActiveAbility(int new_active_ability_code, BattleInfo.Ability switchedAbility)
		{
			// The pre-switch code is kept here so ReturnSwitchedActiveAbility can restore it.
			_switchedActiveAbilityCode = _activeAbilityVO.code;
			_activeAbilityVO.UpdateCode(new_active_ability_code);

			// リキャストタイムとMPを転送して表示崩れを防止
			_activeAbilityVO.left_msec = switchedAbility.left_msec;
			_activeAbilityVO.current_mp = switchedAbility.current_mp;

			PlaySwitchEffect();
			UpdateActiveAbilityVO(_activeAbilityVO);
		}

		public void ReturnSwitchedActiveAbility(BattleInfo.Ability originalAbility = null)
		{
			// A no-op when no switch is active, which lets ReturnAllSwitchedSkill call it on every
			// button.
			if(_switchedActiveAbilityCode == -1) { return; }

			_activeAbilityVO.UpdateCode(_switchedActiveAbilityCode);
			_switchedActiveAbilityCode = -1;

			// Without the buff's ability data the recast is cleared to 0 and the cost goes back to
			// the base mp.
			_activeAbilityVO.left_msec = originalAbility != null ? originalAbility.left_msec : 0;
			_activeAbilityVO.current_mp = originalAbility != null ? originalAbility.current_mp : _activeAbilityVO.mp;

			PlaySwitchEffect();
			UpdateActiveAbilityVO(_activeAbilityVO);
		}

		private void PlaySwitchEffect()
		{
			// The effect is centred on the button and destroyed after 2 seconds.
			RectTransform effect = (RectTransform) Instantiate(switchEffectPrefab).transform;

			effect.SetParent(transform, false);
			effect.anchoredPosition = Vector2.zero; 

			Destroy(effect.gameObject,2);
		}

		private void InitActiveButton()
		{
			Texture2D _ti = BattleAssets.Instance.GetAsset<Texture2D>(_activeAbilityVO.icon_image_path);
			if (_ti) {
				
				_iconTexture = _ti;
				icon.texture = _iconTexture;
				waveIcon.texture = _iconTexture;
				maskImg.texture = _iconTexture;

				// The sprite uses a fixed 128x128 rect from the icon's origin, so the icon must be
				// at least that large.
				Sprite sp = Sprite.Create(_iconTexture, new Rect(0, 0, 128, 128), Vector2.zero);
				flushImage.sprite = sp;

				// The button is only activated when its icon is found.
				gameObject.SetActive(true);
			}else {
				Debug.unityLogger.LogError ("Error", "[ActionButton.Init] not found skill icon:" + _activeAbilityVO.icon_image_path);
			}

			// ボタンの状態を計算
			ActionButton.NoUseReason _noUseReason = ConfirmInteractable(_battleTarget, _unitVO, _activeAbilityVO);

			// MP計算
			UpdateMpStatus(_noUseReason);
		}

		private void InitEmptyButton()
		{
			mp.gameObject.SetActive(false);
			flushImage.gameObject.SetActive(false);
			waveIcon.gameObject.SetActive(false);
			flushImage.fillAmount = 0f;
			maskImg.gameObject.SetActive(false);
		}

		public void SetSilenceActive(bool flag)
		{
			// The silence overlay can only appear on magic skills; empty and non-magic buttons
			// always hide it.
			silenceGO.SetActive(activeAbilityVO != null && activeAbilityVO.magic_flg ? flag : false);
		}

		private void CheckInvalidSkill()
		{
			// In a quest battle a skill with charge_type 2 is flagged invalid, and UpdateMaskImg
			// then forces the mask-only look.
			invalidSkill = Core.App.core.currentBattleVO.battleType == BattleDef.QUEST_BATTLE && _activeAbilityVO.charge_type == 2;
		}

		/// <summary>
		/// Afterwards isEmpty is true, so Update and the pointer handlers stop.
		/// </summary>
		public void Dispose()
		{
			_iconTexture = null;
			_activeAbilityVO = null;
			_unitVO = null;
			_battleTarget = null;
			_panelManager = null;
			_battleUIManager = null;
		}

		/// <summary>
		/// 毎フレーム呼ばれデータを更新
		/// </summary>
		private void Update()
		{
			if (!isEmpty)
			{
				// ボタンの状態を計算
				ActionButton.NoUseReason _noUseReason = ConfirmInteractable(_battleTarget, _unitVO, _activeAbilityVO);

				// MP計算
				UpdateMpStatus(_noUseReason);

				// リキャスト計測
				UpdateRecastTime(_noUseReason, _activeAbilityVO);

				// アイコンの表示設定
				UpdateMaskImg(_noUseReason);
			}
		}
			
		private void UpdateMpStatus(NoUseReason reason)
		{
			// MP不足状態の判定
			if (_unitVO.real_mp < _activeAbilityVO.current_mp)
			{
				mp.color = Color.red;
			}
			else
			{
				mp.color = Utils.ConvertHexToColor(0xFFFFFFFF);
				if (_activeAbilityVO.current_mp > _activeAbilityVO.mp)
				{
					mp.color = Utils.ConvertHexToColor(0x6D86FFFF);
				}
				else if (_activeAbilityVO.current_mp < _activeAbilityVO.mp)
				{
					mp.color = Utils.ConvertHexToColor(0x22F42CFF);
				}       
			}
			mp.text = _activeAbilityVO.current_mp.ToString();
		}

		// マスクイメージ等、毎フレーム更新
		protected virtual void UpdateRecastTime(ActionButton.NoUseReason reason, ActiveAbilityVO a_activeAbilityVO)
		{
			// スキルのチャージ方法に応じて描画を調整
			BattlePartyVO _battleParty = Core.App.core.playerBattlePartyVO;
			
			if (_battleParty != null) 
			{
				// Each charge_type 0 to 2 overwrites this; any other type keeps recast_sec, so the
				// fill is 1.
				float _recastTime = a_activeAbilityVO.recast_sec;

				// 戦闘前
				if (!_battleParty.InBattle()) 
				{
					// Before battle, types 0 and 2 count down unless the unit is dead and type 1
					// holds still; in battle, types 0 and 1 count down and type 2 holds.
					switch (a_activeAbilityVO.charge_type) 
					{
						case 0:
						case 2:
						{
							bool update = reason != ActionButton.NoUseReason.Dead;
							_recastTime = UpdateRecastTimeMSec(a_activeAbilityVO, update);
							break;
						}
						case 1:
						{
							_recastTime = UpdateRecastTimeMSec(a_activeAbilityVO, false);
							break;
						}
					}
				} 
				// 戦闘中
				else 
				{
					switch (a_activeAbilityVO.charge_type) 
					{
						case 0:
						case 1:
						{
							bool update = reason != ActionButton.NoUseReason.Dead;
							_recastTime = UpdateRecastTimeMSec(a_activeAbilityVO, update);
							break;
						}
						case 2:
						{
							_recastTime = UpdateRecastTimeMSec(a_activeAbilityVO, false);
							break;
						}
					}
				}
				
				// The fill is the remaining fraction: left_msec 3000 with recast_sec 6 gives 3 / 6
				// = 0.5.
				flushImage.fillAmount = _recastTime / a_activeAbilityVO.recast_sec;
			}
		}

		private float UpdateRecastTimeMSec(ActiveAbilityVO a_activeAbilityVO, bool a_update) {
			if(a_update){
				if(unitVO.hasWind)
				{
					// Wind halves the countdown: a 33.4 ms frame subtracts 33 normally and 33 / 2
					// = 16 with wind, by integer division.
					a_activeAbilityVO.left_msec -= Mathf.FloorToInt(Time.deltaTime * 1000f) / 2;
				}
				else
				{
					a_activeAbilityVO.left_msec -= Mathf.FloorToInt(Time.deltaTime * 1000f);
				}

				// The clamp at 0 ends WaitRecast and brings the fill to 0.
				if(a_activeAbilityVO.left_msec < 0){
					a_activeAbilityVO.left_msec = 0;
				}
			}

			// Returned in seconds to match recast_sec.
			return a_activeAbilityVO.left_msec / 1000f;
		}

		/// <summary>
		/// スキルボタンの表示条件を判定
		/// </summary>
		private ActionButton.NoUseReason ConfirmInteractable(BattleTarget a_battleTarget, UnitVO a_unitVO, ActiveAbilityVO a_activeAbilityVO)
		{
			// Checks run in priority order and the first match wins. A dead, stunned unit reports
			// Dead, silence only blocks magic skills, and NotEnoughMp and WaitRecast are reached
			// only when no ailment applies.
			if (a_battleTarget == null || a_unitVO == null || a_activeAbilityVO == null)
			{
				return NoUseReason.Disable;
			}
			if (a_unitVO.real_hp <= 0)
			{
				return NoUseReason.Dead;
			}
			if (!a_battleTarget.IsEnable())
			{
				return NoUseReason.TargetStatus;
			}
			if (a_unitVO.action_inquiry)
			{
				return NoUseReason.AlreadySelected;
			}
			if (a_unitVO.hasSilence && a_activeAbilityVO.magic_flg)
			{
				return NoUseReason.HasSilence;
			}
			if (a_unitVO.hasStun)
			{
				return NoUseReason.HasStun;
			}
			if (a_unitVO.hasFrozen)
			{
				return NoUseReason.HasFrozen;
			}
			if (a_unitVO.hasSleep)
			{
				return NoUseReason.HasSleep;
			}
			if (a_unitVO.hasBerserker)
			{
				return NoUseReason.HasBerserker;
			}
			if (a_unitVO.real_mp < a_activeAbilityVO.current_mp)
			{
				return NoUseReason.NotEnoughMp;
			}
			if (a_activeAbilityVO.left_msec > 0)
			{
				return NoUseReason.WaitRecast;
			}

			return NoUseReason.Enable;
		}

		private void UpdateMaskImg(ActionButton.NoUseReason reason)
		{
			switch (reason)
			{
				case NoUseReason.Enable:
				{
					flushImage.gameObject.SetActive(false);
					// blinkGraphic.SetLimitSec runs only on the frame a hidden wave icon comes
					// back.
					if (!waveIcon.gameObject.activeSelf && blinkGraphic.enabled)
					{
						blinkGraphic.SetLimitSec();
					}
					waveIcon.gameObject.SetActive(true);
					maskImg.gameObject.SetActive(false);
					break;
				}
				// These reasons show the flush and mask images together. HasFrozen, HasSleep,
				// NotEnoughMp, InvalidSkill and Disable fall to default, which shows the mask
				// alone.
				case NoUseReason.AlreadySelected:
				case NoUseReason.TargetStatus:

				// button色変える
				case NoUseReason.HasSilence: 
				case NoUseReason.HasStun:
				case NoUseReason.HasBerserker:
				case NoUseReason.Dead:
				{
					flushImage.gameObject.SetActive(true);
					waveIcon.gameObject.SetActive(false);
					maskImg.gameObject.SetActive(true);
					break;
				}
				// Only the flush image shows, with the fill UpdateRecastTime set.
				case NoUseReason.WaitRecast: 
				{
					flushImage.gameObject.SetActive(true);
					waveIcon.gameObject.SetActive(false);
					maskImg.gameObject.SetActive(false);
					break;
				}
				default:
				{
					flushImage.gameObject.SetActive(false);
					waveIcon.gameObject.SetActive(false);
					maskImg.gameObject.SetActive(true);
					break;
				}
			}

			// These overrides apply after the reason-based state; invalidSkill comes last, so it
			// wins over maskEnable.
			if(maskEnable){
				//波アイコン消す
				flushImage.gameObject.SetActive(true);
				waveIcon.gameObject.SetActive(false);
				maskImg.gameObject.SetActive(true);
			}

			if (invalidSkill)
			{
				flushImage.gameObject.SetActive(false);
				waveIcon.gameObject.SetActive(false);
				maskImg.gameObject.SetActive(true);
			}
		}

		public void ShurinkBtnSize()
		{
			transform.localScale = new Vector3(0.9f, 0.9f, 1f); 
		}

		public void ExpandBtnSize()
		{
			transform.localScale = new Vector3(1, 1, 1f);
		}

		void AutoTarget()
		{
			if (_panelManager == null) {
				return;
			}
			_panelManager.targetSelector.CastActionToAutoTarget(_battleTarget, _unitVO);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Any visible overlay blocks the press, and Update resets these every frame, so the
			// check follows the current reason.
			if(isEmpty || silenceGO.activeSelf || flushImage.gameObject.activeSelf || maskImg.gameObject.activeSelf) {
				return;
			}

			ShurinkBtnSize();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if(isEmpty || silenceGO.activeSelf || flushImage.gameObject.activeSelf || maskImg.gameObject.activeSelf) {
				return;
			}

			// The release casts the skill at an automatic target through the panel manager, then
			// restores the size.
			AutoTarget();
			ExpandBtnSize();
		}
	}
}
