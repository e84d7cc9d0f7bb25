using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.Sound;
using Jalriren.UI;
using Jalriren.Util;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Matching;
using Scenes.Shared;

namespace Scenes.ExpeditionMenu.Result
{
	/// <summary>
	/// 	バトル結果ウィンドウ
	/// </summary>
	public class BattleResultWindow : WindowBase
	{
		// 勝利時背景
		[SerializeField] private GameObject 	 _wonBG;	
		// 敗北時背景
		[SerializeField] private GameObject 	 _lostBG;
		[SerializeField] private Text			 _gainMoneyText;
		// エリア名
		[SerializeField] private Text			 _areaText;
		// 時間テキスト
		[SerializeField] private Text            _timerText;

		[SerializeField] private GameObject      _buttonGroupGO;
		[SerializeField] private GameObject      _nextButtonGO;

		[SerializeField] private Button          _againButton;
		[SerializeField] private Text            _againText;
		[SerializeField] private GameObject      _easyModeGlow;
		
		// リトライ方法選択ウィンドウのprefab
		[SerializeField] GameObject _retryMethodsWindowPrefab;
		// レポートウィンドウ
		[SerializeField] BattleReportWindow _battleReportWindow;
		// 勝利演出イメージ
		[SerializeField] GameObject _victoryParticlePrefab1;
		// 勝利演出イメージ
		[SerializeField] GameObject _victoryParticlePrefab2;
		// 戦闘結果用
		[SerializeField] RewardResult _rewardResult;
		// 勝利演出の親
		[SerializeField] Transform _winParticleParent;
		[SerializeField] PunipuniMove _winMove1;
		[SerializeField] PunipuniMove _winMove2;
		[SerializeField] PunipuniMove _winMove3;
		// 戦闘終了時勝利SE
		[SerializeField] SEContainer      _battleFinishSE;
		[SerializeField] AvatarBonusInfo _avatarBonusInfo;

		[SerializeField] GameObject _updateRecordWindowPrefab;
		[SerializeField] GameObject _teachingGO;

		[SerializeField] GameObject _tweetButtonGO;

		// RecruitRoomScreen
		[SerializeField] GameObject _recruitRoomScreen;

		private RectTransform _winParticle2;
		private BattleVO _battleVO;
		private	BattleResultVO _battleResultVO;
		private List<BattlePartyVO> _partyVOs;
		private Action _returnMapCallBack;
		// レイドだったらtrue
		private bool _isRaid;
		//エリアがイベントだったらtrue
		private bool _isInstance;
		private bool _displayAvatarBonus;
		// 強化リトライが可能だったらtrue
		private bool _ableToUseEasyMode;
		//レポートボタンを2回押さないようにするフラグ
		private bool _evenOpenReport;

		private ConfirmWindow scoreWindow;
		
		public void Initialize(BattleVO battleVO,
		                       List<BattlePartyVO> partyVOs, 
		                       string stageName,
		                       bool isRaid,
		                       Action returnMapCallBack,
		                       bool isInstance = false)
		{
			_battleVO = battleVO;
			_battleResultVO = battleVO.battleResultVO;
			_partyVOs = partyVOs;
			_returnMapCallBack = returnMapCallBack;
			_isRaid = isRaid;
			_isInstance = isInstance;
			
			_buttonGroupGO.SetActive(false);
			_nextButtonGO.SetActive(false);

			// 経験値表示などに使う、プレイヤーが所持している参戦式姫
			List<UnitVO> unitVOs = new List<UnitVO>();
			partyVOs.ForEach(partyVO => {
				partyVO.unitVOs.ForEach(vo => {
					if (App.core.unitVOs.Exists(a => a.id == vo.id))
					{
						unitVOs.Add(vo);
					}
				});
			});
			DisplayAvatarBonus();
			_rewardResult.Initialize(_battleResultVO, null, unitVOs, OnCompleteItemPopTweenFlow, _isInstance, _displayAvatarBonus);

			_areaText.text  = stageName;
			_timerText.text = Utils.ConvertSecToTimeString(_battleResultVO.total_time/1000, false, true);

			if (_battleResultVO.won) {
				// 勝利ならエフェクト表示
				_wonBG.SetActive(true);
				onAfterOpen = () => { StartCoroutine(StartAnimation()); };
			} else {
				// 敗北ならそのまま表示
				_lostBG.SetActive(true);
				_buttonGroupGO.SetActive(true);
				_nextButtonGO.SetActive(true);

				if (LoginID.Instance.CanLoginTwitter())
				{
					_tweetButtonGO.SetActive(true);
				}

				if (App.core.playerVO.rank < 30)
				{
					_teachingGO.SetActive(true);
				}

				AutoDefeatDialog();

				// ポイント破壊ミッション失敗//////////
				if(_battleResultVO.areaVO != null && _battleResultVO.defeat_count > 0){
					ShowDefeatScore();
				}
				///////////////////////////////////////
			}
			
			SetAgainButton();
		}

		private void AutoDefeatDialog () {
			if(App.core.currentBattleVO.repeatNum > 0){
				var confirm = ConfirmWindow.Build("確認",
				                                  "戦闘に敗北したため、自動周回を停止します。",
					                              null, 
					                              "閉じる");
				WindowManager.OpenWithModal(confirm, true);
				App.core.currentBattleVO.repeatNum = App.core.currentBattleVO.currntRepeatNum = 0;
			}

		}

		private void DisplayAvatarBonus() {
			List<EnemyGroupMasterVO> enemyGroupMasterVOs;
			if (!_isRaid)
			{
				if (_battleResultVO.areaVO != null)
				{
					enemyGroupMasterVOs =
						App.core.enemyGroupMasterVOs.Where(a => _battleResultVO.areaVO.master.enemy_group_codes.Contains(a.Key))
						    .Select(a => a.Value).ToList();

					_displayAvatarBonus =
						enemyGroupMasterVOs.Select(a => a.hasBonusDropItem()).Any(flg =>  {var e = true;return flg == e;} );
				}
				else
				{
					_displayAvatarBonus = false;
				}
			}
			else
			{
				enemyGroupMasterVOs = _battleVO.iEnemyGroupCodes.Select(code => App.core.enemyGroupMasterVOs[code]).ToList();
				_displayAvatarBonus =
					enemyGroupMasterVOs.Select(a => a.hasBonusDropItem()).Any(flg =>  {var e = true;return flg == e;} );
			}
			
			_avatarBonusInfo.gameObject.SetActive(_displayAvatarBonus);
			if(_displayAvatarBonus)
				_avatarBonusInfo.SetData(_partyVOs);
		}

		/// <summary>
		/// もう一度ボタン//////////////////////////////
		/// </summary>
		private void SetAgainButton()
		{
			_againText.text = !_battleResultVO.won ?  "再挑戦" : "もう一度";
			if (_isInstance && _battleResultVO.won)
			{
				_againButton.gameObject.SetActive(false);
				return;
			}

			// クエスト・宝探しの場合、もう一度ボタンは非表示
			if (_battleVO.hunting_vo != null)
			{
				_againButton.gameObject.SetActive(false);
			}
			// タイムアタック専用マップ
			else if (_battleVO.speed_run_vo != null)
			{
				_againButton.gameObject.SetActive(true);
			}
			// レイドの場合、レイドの挑戦可否チェックを行う
			else if (_battleResultVO.areaVO == null || _isRaid)
			{
				//anotherｂｔｌ 参加者が戦闘終了時、またレイドはもう一度ボタン非表示
				_againButton.gameObject.SetActive(false);
				
				//寄り合い確認、バトルオーナーであるか
				if (App.core.currentBattleVO.owner_id == App.core.playerVO.id)
				{
					if (_battleResultVO.won)
					{
						_againButton.gameObject.SetActive(true);
					}
				}
			}
			//タワーエリアだったらさよなら
			else if (_battleResultVO.areaVO.master.isTowerArea)
			{
				_againButton.gameObject.SetActive(false);
			}
			else if (App.core.regionMasterDic[_battleResultVO.areaVO.master.region_code].required_item_code != 0)
			{
				_againButton.gameObject.SetActive(false);
			}
			else
			{
				AreaVO areaVO = _battleResultVO.areaVO;
				if (areaVO.master.kind == 4)
				{
					_againButton.gameObject.SetActive(false);
					return;
				}
				
				RegionMasterVO regionMasterVO = App.core.regionMasterDic[areaVO.master.region_code];
				bool ableToUseButton = AbleToAgainButton(regionMasterVO);
				_againButton.interactable = ableToUseButton;
				_ableToUseEasyMode = ableToUseButton && CheckEasyModeUsable(regionMasterVO);
				_easyModeGlow.SetActive(_ableToUseEasyMode);
			}
		}

		/**
		 *  演出をスタート
		 */
		private IEnumerator StartAnimation()
		{
			CreateWinParticle();
			yield return new WaitForSeconds(0.25f);
			_winMove1.Play(0.5f);
			yield return new WaitForSeconds(0.1f);
			_winMove2.Play(0.5f);
			yield return new WaitForSeconds(0.1f);
			_winMove3.Play(0.5f);
			yield return new WaitForSeconds(0.1f);
			StartCoroutine(_rewardResult.StartAnimation());
		}

		private void CreateWinParticle()
		{
            _battleFinishSE.PlaySE();
            RectTransform winParticle1 = Instantiate(_victoryParticlePrefab1).transform as RectTransform;
            winParticle1.SetParent(_winParticleParent, false);
            winParticle1.anchoredPosition = new Vector2(-200f, 260f);

            _winParticle2 = Instantiate(_victoryParticlePrefab2).transform as RectTransform;
            _winParticle2.SetParent(_winParticleParent, false);
            _winParticle2.anchoredPosition = new Vector2(-200f, 260f);
		}

		private void OnCompleteItemPopTweenFlow()
		{
			// タイムアタックのベストタイム判定
			if (_battleVO.speed_run_vo != null && _battleResultVO.mission_completed)
			{
				if (_battleVO.speed_run_vo.best_time == 0 || _battleVO.speed_run_vo.best_time > _battleResultVO.total_time)
				{
					ShowBestTime();	
					_battleVO.speed_run_vo.best_time = _battleResultVO.total_time;
				}
			}

			// ポイント破壊ミッション成功//////////
			if(_battleResultVO.areaVO != null && _battleResultVO.defeat_count > 0){
				ShowDefeatScore();	
			}
			//////////////////////////////////////

			// レイドレート
			if (App.core.playerVO.rank >= 15 && _isRaid)
			{
				RateBoxManager.Instance.IncrementCustomCounter(1);
				RateBoxManager.Instance.ShowRateBox(false);
			}
			_buttonGroupGO.SetActive(true);
			_nextButtonGO.SetActive(true);

			if (LoginID.Instance.CanLoginTwitter())
			{
				_tweetButtonGO.SetActive(true);
			}

			AutoRepeatCheck();
			Invoke("AutoRetury", 2.0f);
		}

		// 自動周回
		private void AutoRepeatCheck() {
			if(App.core.currentBattleVO.repeatNum > 0){
				if (!isPlayableCurrentArea())
				{
					App.core.currentBattleVO.repeatNum = App.core.currentBattleVO.currntRepeatNum = 0;

					var confirm = ConfirmWindow.Build("確認",
													  "イベント期間が終了しため、自動周回を停止します。",
													  null, 
													  "閉じる");
					WindowManager.OpenWithModal(confirm, true);
				}
				else if (App.core.currentBattleVO.repeatNum == App.core.currentBattleVO.currntRepeatNum){
					App.core.currentBattleVO.repeatNum = App.core.currentBattleVO.currntRepeatNum = 0;
					var confirm = ConfirmWindow.Build("確認",
					                                  "指定戦闘回数に達したため、自動周回を停止します。", 
					                                  null, 
					                                  "閉じる");
					WindowManager.OpenWithModal(confirm, true);
				}else{
					StartCoroutine(AutoRetury());
				}
			}
		}

		/// <summary>
		/// 現在のエリアがプレイ可能か調べる
		/// </summary>
		/// <returns></returns>
		private bool isPlayableCurrentArea()
		{
			bool ret_playable = true;

			//raidエリアはいつでもあそべる
			if (_isRaid || _battleResultVO.areaVO == null)
			{
				return ret_playable;
			}

			int region_code = App.core.areaMasterDic[App.core.currentBattleVO.area_code].region_code;

			if (App.core.regionMasterDic[region_code].kind == (int)RegionMasterVO.KIND.EVENT) //冒険
			{
				int event_code = App.core.regionMasterDic[region_code].event_code;
				ret_playable = false;
				if (App.core.eventMasterDic.ContainsKey(event_code))
				{
					DateTime now_time = App.Now;
					DateTime baginTime = App.core.eventMasterDic[event_code].beginning_at;
					DateTime endTime = App.core.eventMasterDic[event_code].end_at;

					if (baginTime <= now_time && now_time <= endTime)
					{
						ret_playable = true;
					}
				}
			}

			return ret_playable;
		}

		// 自動周回を中断
		private void CancelAutoRepeat(Action callback) {
			if(App.core.currentBattleVO.repeatNum > 0){
				StopCoroutine(AutoRetury());
				App.core.currentBattleVO.repeatNum = App.core.currentBattleVO.currntRepeatNum = 0;
				
				var confirm = ConfirmWindow.Build("確認",
												  "自動周回を中断しました。",
												  () => callback(), 
												  "閉じる");
				WindowManager.OpenWithModal(confirm, true);
			}else{
				callback();
			}
		}

        IEnumerator AutoRetury()
		{
			yield return new WaitForSeconds (2.0f);
			if(App.core.currentBattleVO.repeatNum > App.core.currentBattleVO.currntRepeatNum){
				NormalRetry();
			}
		}

		/// <summary>
		/// IDが存在し、利用回数があればtrue
		/// </summary>
		private bool AbleToAgainButton(RegionMasterVO regionMasterVO)
		{
			bool flg = !PlayerCreateSceneController.IsNewPlayer;
			// APチェック
			bool hasEnoughAP = App.core.playerVO.ap >= _battleResultVO.areaVO.master.required_ap;
			RegionVO regionVO = App.core.playerVO.charRegions.FirstOrDefault(vo => vo.region_code == regionMasterVO.code);

			// エリア利用回数チェック
			if (regionVO != null) {

				if (regionVO.enterable_count <= 0)
				{
					return false;
				}

				if (!hasEnoughAP)
				{
					return false;
				}
				return flg;
			}
            //////////////////////////////////////////////////////////////////////////////
            else
            {

                if (!hasEnoughAP)
                {
                    return false;
                }

                return flg;
            }
            //////////////////////////////////////////////////////////////////////////////
		}
		
		/// <summary>
		/// エリア別戦闘難易度システムの強制リトライ条件を満たすか
		/// </summary>
		/// <param name="regionMasterVO"></param>
		/// <returns></returns>
		private bool CheckEasyModeUsable(RegionMasterVO regionMasterVO)
		{
			// 勝ってる時は使用不可
			if (_battleResultVO.won)
			{
				return false;
			}

			if (regionMasterVO.kind != (int)RegionMasterVO.KIND.MAIN)
			{
				return false;
			}

			// 神霊石が使用されていない場合は使用不可
			if (regionMasterVO.required_power == 0)
			{
				return false;
			}

			// 必要な神霊石を保持してなければ使用不可
			if (regionMasterVO.required_power > App.core.playerVO.point)
			{
				return false;
			}

			return true;
		}


		///////////////////////////////再挑戦・次へボタン///////////////////////////////////

		/// <summary>
		/// 次へボタン
		/// </summary>
		public void OnClickNextButton()
		{
			CancelAutoRepeat(() =>
			{
				if (!isPlayableCurrentArea())
				{
					ScreenShotTweetManager.Instance.DeleteScreenShot();


					SceneLoader.Instance.blackOutInLayer.BlackOut(null);
					SceneLoader.Instance.EnterOverlay(false);

					
					GardenSceneController.LoadMyGarden (false, false, false);

				}
				else if (_returnMapCallBack != null)
				{
					ScreenShotTweetManager.Instance.DeleteScreenShot();
					App.proxy.unitProxy.LoadSelfUnits(() => { }, null);
					_returnMapCallBack();
				}

			});
		}
		
		/// <summary>
		/// 再挑戦ボタン
		/// </summary>
		public void OnClickRetryButton()
		{
			CancelAutoRepeat(() =>
			{
				if (_isRaid)
				{
					CheckUpdateRaid();
				}
				else if (_ableToUseEasyMode)
				{
				OpenRetryMethodsWindow();
				}
				else
				{
					NormalRetry();
				}
			});
		}

		private void OpenRetryMethodsWindow()
		{
			var retryMethodsWindow = Instantiate(_retryMethodsWindowPrefab).GetComponent<RetryMethodsWindow>();
			retryMethodsWindow.Initialize(NormalRetry, EasyModeRetry);
			WindowManager.OpenWithModal(retryMethodsWindow, true);
		}

		/// <summary>
		/// エリア別戦闘難易度システムに関わらず再挑戦
		/// </summary>
		private void NormalRetry()
		{
			if (_battleVO.hunting_vo != null)
			{
				return;
			}
			ScreenShotTweetManager.Instance.DeleteScreenShot();
			int[] partyIndexes = App.core.selectedPartyVOs.Select(a => a.index).ToArray();

			if (_battleResultVO.areaVO != null)
			{
                /////////////////繰り返しミッション用
                int areaCode = _battleResultVO.areaVO.area_code;
                int currentRepeatNum = 0;
                if (App.core.currentBattleVO.repeatNum > 0)
                {
                    currentRepeatNum = App.core.currentBattleVO.currntRepeatNum + 1;
                }
                ////////////////

				// エリア
				App.proxy.unitProxy.LoadSelfUnits(() =>
				{
                    DummySceneController.Load(null, () =>
                    {
                        SoloBattleScene.Load(areaCode, partyIndexes, false, App.core.currentBattleVO.repeatNum, currentRepeatNum);
                    });

				}, null);
			}
			else if (_battleVO.speed_run_vo != null)
			{
				App.proxy.unitProxy.LoadSelfUnits(() => DummySceneController.Load(null, () => SoloBattleScene.LoadAsSpeedRun(_battleVO.speed_run_vo, partyIndexes)), null);
			}
		}

		private void RaidRetry()
		{
			ScreenShotTweetManager.Instance.DeleteScreenShot();
			int[] partyIndexes = App.core.selectedPartyVOs.Select(a => a.index).ToArray();

            App.core.currentRaidBattle = null;
            App.proxy.matchingProxy.Create(App.core.currentRaidMasterVO, App.core.currentDifficulty, partyIndexes[0], App.core.currentSecretKey, matchingVO => {
				App.core.selectedPartyKind = App.core.currentRaidMasterVO.group_code;
				var screen = Instantiate(_recruitRoomScreen).GetComponent<RecruitRoomScreen>();
				screen.Initialize(matchingVO, App.core.currentRaidMasterVO);
				ScreenManager.Open(screen, false, true, true, true);
			});
		}

		private void EasyModeRetry()
		{
			RegionMasterVO regionMasterVO = MasterVO.Instance.RegionMasterDic[_battleResultVO.areaVO.master.region_code];
			int requiredPowerNum = regionMasterVO.required_power;
			
			string message = "神霊石" + requiredPowerNum + "個を消費して、" 
			                 + "\n戦闘に参加している式姫を「神霊強化」状態にして再挑戦します。" 
			                 + "\n" 
			                 + "\n" + "<color=red>神霊強化状態では、" 
			                 + "\nHP / 物理・魔法攻撃力 / 物理・魔法防御力" 
			                 + "\nが1.5倍になります。</color>" 
			                 + "\n" 
			                 + "\nよろしいですか？";
			
			var window = YesNoWindow.Build("確認", message, () =>
			{
				ScreenShotTweetManager.Instance.DeleteScreenShot();
				int[] partyIndexes = App.core.selectedPartyVOs.Select(a => a.index).ToArray();

				if (_battleResultVO.areaVO != null)
				{
					// エリア
					int areaCode = _battleResultVO.areaVO.area_code;
					App.proxy.unitProxy.LoadSelfUnits(() => DummySceneController.Load(null, () => { 
						SoloBattleScene.Load(areaCode, partyIndexes, true, 0, 1);
                        AppsFlyerManager.Instance.trackSpentingPower(AppsFlyerManager.SpentPowerType.EasyMode, requiredPowerNum);
                        App.core.playerVO.point -= requiredPowerNum;
                    }), null);
				}
			}, OpenRetryMethodsWindow, "はい", "いいえ", true);
			
			WindowManager.OpenWithModal(window, true);
		}
		
		private void CheckUpdateRaid()
		{
			App.proxy.matchingProxy.LoadOpenPossibleEnemyList(enemyPopVOList =>
			{
				if (enemyPopVOList.Any(enemy => enemy.code == App.core.currentRaidMasterVO.code))
				{
					if (AbleToAgainRaid()) 
					{
						RaidRetry();
					}
				}
				else
				{
					var confirm = ConfirmWindow.Build("確認", "協力戦が更新されました", OnClickNextButton, "閉じる");
					WindowManager.OpenWithModal(confirm, true);
				}
			}, null);
		}

		/// <summary>
		///  協力戦に再挑戦できるかのチェック
		/// </summary>
		private bool AbleToAgainRaid()
		{
			// playable ＝ 1日あたりの募集挑戦可能回数
			if(App.core.currentRaidMasterVO.playable && App.core.currentRaidMasterVO.kind == 1)
			{
				var confirm = ConfirmWindow.Build("確認", "本日はこれ以上挑戦できません", null, "閉じる");
				WindowManager.OpenWithModal(confirm, true);
				return false;
			}

			if(!App.core.currentRaidMasterVO.able_to_use_item && App.core.currentRaidMasterVO.required_ap > App.core.playerVO.ap)
			{
				var confirm = ConfirmWindow.Build("確認", "募集に必要なスタミナが足りません", null, "閉じる");
				WindowManager.OpenWithModal(confirm, true);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 詳細ボタン
		/// </summary>
		public void OnClickReportButton()
		{
			CancelAutoRepeat(() =>
			{
				if (!_evenOpenReport)
				{
					_battleReportWindow.Initialize(_partyVOs, _battleResultVO.achievementVO, _isRaid,
					                               () => { if (_battleResultVO.won) SetWinParticleActive(true); }, _displayAvatarBonus);
				}

				if (_battleResultVO.won)
					SetWinParticleActive(false);

				_battleReportWindow.gameObject.SetActive(true);
				_battleReportWindow.AnimationOpen(0.15f);
				_evenOpenReport = true;
			});
		}

		private void SetWinParticleActive(bool active)
		{
			_winParticle2.gameObject.SetActive(active);
			_winMove1.gameObject.SetActive(active);
			_winMove2.gameObject.SetActive(active);
			_winMove3.gameObject.SetActive(active);
		}

		//﻿■□■□■□═ 最短クリアタイム記録 ■□■□■□＝	//
		///<summary>
		///  最短クリアタイム記録
		/// </summary>
		private void ShowBestTime()
		{
			string nowBest = Utils.ConvertMiliSecToTimeStringWithFewSec(_battleResultVO.total_time);
			string dispBest = _battleVO.speed_run_vo.best_time == 0 ? "無し" : Utils.ConvertMiliSecToTimeStringWithFewSec(_battleVO.speed_run_vo.best_time);

			UpdateRecordWindow updateRecordWindow = Instantiate(_updateRecordWindowPrefab).GetComponent<UpdateRecordWindow>();
			updateRecordWindow.Initialize(nowBest, dispBest, null);
			WindowManager.OpenWithModal(updateRecordWindow, true);
		}

		public void OnClickTweetButton()
		{
			CancelAutoRepeat(() =>
			{
				ScreenShotTweetManager.Instance.TakeScreenShot();
				ScreenShotTweetManager.Instance.ScreenShotTweet("私の討伐隊", "#ひねもす式姫", null);
			});
		}

		public void OnClickTeachingBanner()
		{
			App.webView.Show(ServerConfig.Instance.siteTextBook, "指南書");
		}

		///////////////////ポイント破壊ミッション///////////////////
		private void ShowDefeatScore(){
			List<int> stateList = new List<int> () {
				4030101,
				4030102,
				4030103,
				4030104
			};
			//掛け算倍率表示
			if(stateList.Contains(_battleResultVO.areaVO.area_code)){

				int defeatScore = _battleResultVO.defeat_count;
				double multi = 1;

				switch(_battleVO.area_code){
				case 4030101:
					multi = 1;
					break;
				case 4030102:
					multi = 1.5;
					break;
				case 4030103:
					multi = 2;
					break;
				case 4030104:
					multi = 10;
					break;
				}
					
				int totalScore = (int)Math.Ceiling (defeatScore * multi);

				scoreWindow = ConfirmWindow.Build("確認",
					defeatScore + "体撃破！" + "\n\n" +
					"撃破獲得もち米" + defeatScore + "個" + "\n" +
					"+ エリアボーナス" + (multi * 100 - 100) + "％" + "\n" +
					"合計もち米" + totalScore + "個獲得" + "\n" +
					"<color=red>※端数の合計もち米は切り上げされます</color>" + "\n" + "\n" +
					"獲得したもち米は贈り物に送られました",
					null, 
					"閉じる");
				
				WindowManager.OpenWithModal(scoreWindow, true);

				if (App.core.currentBattleVO.repeatNum > 0) {
					StartCoroutine (CloseScoreWindow ());
				}

			}
		}

		IEnumerator CloseScoreWindow () {
			yield return new WaitForSeconds (1.0f);
			scoreWindow.AnimationClose (null);

		}
		///////////////////////////////////////////////////////////

	    protected override void Dispose()
	    {
		    _rewardResult.DestroyTweens();
            _rewardResult.Reset();
		    base.Dispose();
		    Destroy(gameObject);
	    }
	}
}
