/*
 * Shows the combined rewards of a multi-run ticket use. Initialize sums money and experience over
 * all reward entries and merges items by item code, keeping kind-2 entries in a separate group
 * placed after the others. It also gathers every unit of the given parties and hands all of this
 * to the RewardResult component, whose animation starts once the window has opened. Closing, by
 * button or by clicking the modal, reloads the parties' units and runs the stored callback when
 * that reload finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.ExpeditionMenu.Result;
using Scenes.Shared;

namespace Scenes.WorldMap {
	/// <summary>
	/// Worldmap - Reward Ticket Window
	/// </summary>
	public class TicketRewardWindow : WindowBase {
		#region Field
		/// <summary>
		/// クエストエリア名
		/// </summary>
		[SerializeField]
		private Text _areaName;

		/// <summary>
		/// 使用した時の巻物枚数
		/// </summary>
		[SerializeField]
		private Text _useSpeedTicketNum;

		/// <summary>
		/// リザルト画面
		/// </summary>
		[SerializeField]
		private GameObject _rewardResultGO;

		/// <summary>
		/// 精霊ボーナス
		/// </summary>
		[SerializeField]
		private AvatarBonusInfo _avatarBonusInfo;

		/// <summary>
		/// 引数に渡されたコールバック
		/// </summary>
		private System.Action _callBack;

		/// <summary>
		/// 出撃パーティVO
		/// </summary>
		private List<PartyVO> _battlePartyVOs;

		/// <summary>
		/// 共鳴情報を表示するか
		/// </summary>
		private bool _displayAvatarBonus;

		/// <summary>
		/// モーダルクリック時のコールバック
		/// </summary>
		/// <value>クエストリザルト画面上のモーダルクリック処理</value>
		public override Action onClickModal {
			get {
				// A click on the modal background behaves the same as the close button.
				return delegate {
					OnClickCloseButton();
				};
			}
		}
		#endregion

		#region Method
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="areaName">Area name.</param>
		/// <param name="useSpeedTicketNum">Use speed ticket number.</param>
		/// <param name="displayAvatarBonus">共鳴情報表示するか</param>
		/// <param name="battlePartyVOs">Battle party v os.</param>
		/// <param name="battleRewardVOs">Battle reward v os.</param>
		/// <param name="callBack">Call back.</param>
		public void Initialize(string areaName, int useSpeedTicketNum, bool displayAvatarBonus, List<PartyVO> battlePartyVOs, List<BattleRewardVO> battleRewardVOs, System.Action callBack) {
			_battlePartyVOs = battlePartyVOs;
			_areaName.text = areaName;
			_displayAvatarBonus = displayAvatarBonus;
			_useSpeedTicketNum.text = useSpeedTicketNum.ToString();
			RewardResult rewardResult = _rewardResultGO.GetComponent<RewardResult>();
			int money = 0;
			int exp = 0;
			Dictionary<int, BattleRewardItemVO> itemObjs = new Dictionary<int, BattleRewardItemVO>();
			Dictionary<int, BattleRewardItemVO> itemAvatars = new Dictionary<int, BattleRewardItemVO>();
			foreach (BattleRewardVO battleRewardVO in battleRewardVOs) {
				money += battleRewardVO.money;
				exp += battleRewardVO.exp;
				var itemVOs = battleRewardVO.battleRewardItemVOs.Where(a => a.kind != 2);
				foreach (var itemVO in itemVOs) {
					// Duplicates are folded into the first entry seen for a code, whose itemVO.num
					// grows in place; codes 7 (2) and 7 (3) from two runs leave one entry with 5.
					if(itemObjs.ContainsKey(itemVO.item_code)) {
						itemObjs[itemVO.item_code].itemVO.num += itemVO.itemVO.num;
					} else {
						itemObjs.Add(itemVO.item_code, itemVO);
					}
				}
				var avatarVOs = battleRewardVO.battleRewardItemVOs.Where(a => a.kind == 2);
				foreach (var avatarVO in avatarVOs) {
					// Kind-2 entries are merged by code the same way but kept in their own
					// dictionary.
					if(itemAvatars.ContainsKey(avatarVO.item_code)) {
						itemAvatars[avatarVO.item_code].itemVO.num += avatarVO.itemVO.num;
					} else {
						itemAvatars.Add(avatarVO.item_code, avatarVO);
					}
				}
			}
			var items = itemObjs.Values.ToList();
			var avatars = itemAvatars.Values.ToList();
			// Kind-2 entries are appended after all other items in the merged reward.
			items.AddRange(avatars);
			BattleRewardVO mergeBattleRewardVO = new BattleRewardVO();
			mergeBattleRewardVO.money = money;
			mergeBattleRewardVO.exp = exp;
			mergeBattleRewardVO.battleRewardItemVOs = items;

			// The unit list holds every unit of every party, in party order, for the result
			// display.
			List<UnitVO> unitVOs = new List<UnitVO> ();
			foreach (var partyVO in battlePartyVOs) {
				foreach (var unitVO in partyVO.unitVOs) {
					unitVOs.Add (unitVO);
				}
			}

			// The bonus panel is shown only when the caller flagged a bonus, and only then is it
			// filled from the parties.
			_avatarBonusInfo.gameObject.SetActive (_displayAvatarBonus);
			if (_displayAvatarBonus) {
				_avatarBonusInfo.SetData (battlePartyVOs);
			}

			rewardResult.Initialize (null, mergeBattleRewardVO, unitVOs, delegate {
			},false,_displayAvatarBonus);
			// Defers the result animation until the window reports that it has opened.
			onAfterOpen = delegate {
				StartCoroutine(rewardResult.StartAnimation ());
			};
			_callBack = callBack;
		}

		/// <summary>
		/// 破棄
		/// </summary>
		protected override void Dispose()
		{
			// The result display's tweens are stopped before base disposal and before the object
			// is destroyed.
			_rewardResultGO.GetComponent<RewardResult>().DestroyTweens();
			base.Dispose();
			// 格納したオブジェクトを破棄
			Destroy (gameObject);
		}

		/// <summary>
		/// 閉じるボタン
		/// </summary>
		public void OnClickCloseButton () {
			// Collects the unit ids of every party for the reload. The stored callback runs only
			// when that reload completes, while the reset and closing animation start immediately.
			List<int> unitIds = new List<int> ();
			foreach (var partyVO in _battlePartyVOs) {
				foreach (var unitId in partyVO.unitIds) {
					unitIds.Add (unitId);
				}
			}
			App.proxy.unitProxy.LoadSelfUnits (delegate {
				_callBack();
			}, unitIds);
			RewardResult rewardResult = _rewardResultGO.GetComponent<RewardResult> ();
			rewardResult.Reset ();
			AnimationClose ();
		}
		#endregion
	}
}
