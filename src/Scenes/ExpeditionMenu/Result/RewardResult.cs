/*
 * Builds and plays a battle-result reward screen, then runs its animations as one chain of
 * callbacks. Initialize must run first: it fills the mission, unit and item rows, records the
 * battle result, and decides whether an experience animation is needed. StartAnimation then plays
 * the first-clear mission effects and the success stamp with any mission reward window. After that
 * come the experience gauges, the katagami animation and the staggered item pops. The chain ends
 * by invoking the callback passed to Initialize. Reset destroys the created rows and DestroyTweens
 * stops stored tweens; StrictlyMissionItem is the single extra mission row used when a mission
 * master is strict.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Sound;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.ExpeditionMenu.Result
{
    /// <summary>任務初回クリア表示</summary>
    public class RewardResult : MonoBehaviour
	{
		#region serialize
		[SerializeField] GameObject _battleResultUnitListItemPrefab;
		[SerializeField] GameObject _battleResultItemListItemPrefab;
		[SerializeField] GameObject _missionListItemPrefab;
		[SerializeField] GameObject _resultBonusWindowPrefab;
		[SerializeField] GameObject _successMarkGo;
		[SerializeField] GameObject _bonusItemListGO;
		[SerializeField] Transform _bonusItemsParent;
		[SerializeField] Transform _unitsListParent;
		[SerializeField] Transform _rewardItemsParent;
		[SerializeField] Transform _missionListParent;
		[SerializeField] StrictlyMissionItem _strictlyMissionItem;
		[SerializeField] Text _rewardMoneyNum;
		[SerializeField] SEContainer _missionClearSE;
		[SerializeField] SEContainer _gaugeIncreseSE;
		[SerializeField] SEContainer _levelUpSE;
		[SerializeField] SEContainer _popItemSE;
		[SerializeField] SEContainer _stampSE;
        [SerializeField] GameObject _rewardKatagamiAnimation;
        [SerializeField] CanvasGroup _itemNothingTextGroup;
		#endregion

		#region const
		/// <summary>
		/// Alpha added per second to the "no items" text, so a fade from 0 to 1 takes about one
		/// second at a value of 1.
		/// </summary>
		private const float NOTHING_TEXT_DISP_SPEED = 1f;
		#endregion
        public IEnumerator StartAnimation()
        {
            // Returns the enumerator unstarted; the caller must run it, for example with
            // StartCoroutine, to begin the chain.
            return StartAnimations();
        }

        public void Reset()
        {
            // Destroys only the rows this component created and tracks in its three lists, then
            // empties the lists so a later Initialize starts from none.
            foreach( BattleResultUnitListItem listItem in _createdUnitListItems )
                Destroy( listItem.gameObject );
            foreach( BattleResultItemListItem listItem in _createdItemListItems )
                Destroy( listItem.gameObject );
            foreach( MissionListItem missionItem in _createdMissionListItems )
                Destroy( missionItem.gameObject );

            _createdUnitListItems.Clear();
            _createdItemListItems.Clear();
            _createdMissionListItems.Clear();
        }

        /// <summary>初期化</summary>
        /// <param name="battleResultVO">戦闘結果</param>
        /// <param name="a_battleRewardVO">戦闘報酬</param>
        /// <param name="UnitVOs">ユーザー</param>
        public void Initialize(BattleResultVO battleResultVO, BattleRewardVO a_battleRewardVO, List<UnitVO> UnitVOs, Action onCompleteItemPopTweenFlow, bool showMission = false, bool displayAvatarBonus = false )
        {
            // Kept for StartAnimations and later callbacks; a null value selects the path that
            // skips mission effects and the success stamp.
            _battleResultVO = battleResultVO;
            BattleRewardVO reward;
            if( battleResultVO != null ) {
                reward = battleResultVO.reward;
                if( reward == null ) {
                    //再戦の対応
                    reward = new BattleRewardVO();
                    reward.exp = 0;
                    reward.money = 0;
                    reward.battleRewardItemVOs = new List<BattleRewardItemVO>();
                }
            } else {
                // With no battle result, the separately passed reward is used instead, and that
                // may be null.
                reward = a_battleRewardVO;
            }

            if( !showMission && battleResultVO != null ) {
                CreateMissionListItems();
            }
            // All missions already finished, none of them in this battle: the success mark is
            // shown at once and not animated later.
            if( battleResultVO != null && battleResultVO.areaVO != null && _battleResultVO.areaVO.IsFinishedAllMission() && !_battleResultVO.areaVO.HasMissionFinishedNow() ) {
                _successMarkGo.SetActive( true );
            }

            _displayAvatarBonus = displayAvatarBonus;

            // Cached so SetBonusItemListInvisible and SetBonusItemListVisible can fade these two
            // images.
            _bonusListContentImage = _bonusItemListGO.FindDeep("Content").GetComponent<Image>();
            _bonusListTitleImage = _bonusItemListGO.FindDeep("TitleImage").GetComponent<Image>();

            _completeItemPopTweenFlow = onCompleteItemPopTweenFlow;

            _rewardMoneyNum.text = reward.money.ToString(); //ゴールドは1つ

            // Must come after the images are cached, since it sets their alpha to 0.
            SetBonusItemListInvisible();

            _expAnimation = false;
            //Unitはリストで
            foreach ( UnitVO unitVO in UnitVOs ) {
                // A unit animates when it is below max level, or at max level with exp under that
                // level's threshold in nextJobExpMasters, and the reward exp is positive. Example:
                // job_level 5 of 5, exp 80, threshold 100, reward 30 gives true.
                bool expAnim = ( unitVO.job_level < unitVO.max_level ||
                                            ( unitVO.job_level == unitVO.max_level &&
                                              unitVO.exp < App.core.nextJobExpMasters[unitVO.exp_code][unitVO.job_level] ) ) &&
                                            reward.exp > 0;
                CreateUnitListItems( unitVO, reward.exp );
                // Becomes true once any unit needs an animation and stays true; ExpTween reads it.
                _expAnimation = _expAnimation ? true : expAnim;
            }

            //Itemもリストで
            List<BattleRewardItemVO> battleRewardItemVOs = reward.battleRewardItemVOs.Where( a => a.kind == BattleRewardItemVO.KIND_BONUS ).ToList(); //ボーナスが最初に表示されるように
            // Bonus items keep their order and each stays separate; only the remaining items are
            // merged by item code below.
            var otherRewardItemVOs = reward.battleRewardItemVOs.Where( a => a.kind != BattleRewardItemVO.KIND_BONUS ).ToList();

            //アイテムの束ねる処理
            List<BattleRewardItemVO> bundleBattleRewardItemVOs = new List<BattleRewardItemVO>();
            foreach ( BattleRewardItemVO battleRewardItemVO in otherRewardItemVOs ) {
                // Matches on item_code only. For example, two entries with code 7 and counts 2 and
                // 3 become one entry with count 5.
                BattleRewardItemVO bundleItem = bundleBattleRewardItemVOs.Find( a => a.item_code == battleRewardItemVO.item_code );
                if ( bundleItem == null ) {
                    // The first entry of each code is copied with copyFrom into a new object, and
                    // later counts are added to that copy.
                    BattleRewardItemVO item = new BattleRewardItemVO();
                    item.copyFrom( battleRewardItemVO );

                    bundleBattleRewardItemVOs.Add( item );
                } else {
                    bundleItem.itemVO.num += battleRewardItemVO.itemVO.num;
                }
            }

            // Descending on a boolean puts KATAGAMI items first; LINQ ordering is stable, so every
            // other item keeps its merged order.
            bundleBattleRewardItemVOs = bundleBattleRewardItemVOs.OrderByDescending( a => ( a.itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI ) ).ToList();
            battleRewardItemVOs.AddRange( bundleBattleRewardItemVOs );
            // Writes the bonus-first, merged list back into the reward object that was resolved
            // above.
            reward.battleRewardItemVOs = battleRewardItemVOs;

            if ( battleRewardItemVOs.Any( a => a.kind == BattleRewardItemVO.KIND_BONUS ) ) {
                // Activates the bonus list, which stays transparent until OnCompleteExpTweenFlow
                // fades it in.
                _bonusItemListGO.SetActive( true );
            }
            // Creates one row per entry, so the order of _createdItemListItems, and with it the
            // pop order, follows this list.
            battleRewardItemVOs.ForEach( ( battleRewardItemVO ) => { CreateItemListItems( battleRewardItemVO ); } ); //束ねたアイテムのリストを渡してあげる
        }

        #region private

        private List<BattleResultUnitListItem> _createdUnitListItems = new List<BattleResultUnitListItem>();
        private List<BattleResultItemListItem> _createdItemListItems = new List<BattleResultItemListItem>();
        private List<MissionListItem> _createdMissionListItems = new List<MissionListItem>();

        private BattleResultVO _battleResultVO;
        private bool _expAnimation;
        private Action _completeItemPopTweenFlow;
        private bool _displayAvatarBonus;
        private Image _bonusListContentImage;
        private Image _bonusListTitleImage;

		/// <summary>
		/// Stored publicly so DestroyTweens can stop them if they are still running.
		/// </summary>
		public GoTween contentImageTween;
		public GoTween titleImageTween;
        public GoTweenFlow expTweenFlow;
        public GoTweenFlow itemPopFlow;

        private IEnumerator StartAnimations()
        {
            // Short pause before the first effect.
            yield return new WaitForSeconds( 0.25f );
            if( _battleResultVO == null ) {
                OnCompleteMissionTween();
            } else if( _battleResultVO.areaVO != null ) {
                foreach( var missionListItem in _createdMissionListItems ) {
                    // Effects play one after another, each waiting for its coroutine to finish,
                    // and only for rows flagged as first achieved.
                    if( missionListItem.isFirstAchieved ) {
                        _missionClearSE.PlaySE();
                        yield return StartCoroutine( missionListItem.AchieveEffect() );
                    }
                }

                if( _strictlyMissionItem.isFirstAchieved ){
					yield return StartCoroutine( _strictlyMissionItem.AchieveEffect() );
				}

                OnCompleteMissionTween();
            } else {
                OnCompleteMissionTween();
            }
        }

        private void OnCompleteMissionTween()
        {
            if ( _battleResultVO == null ) {
                ExpTween(); //再戦では演算しない
            } else if ( _battleResultVO.areaVO != null && _battleResultVO.areaVO.HasMissionFinishedNow() && _battleResultVO.areaVO.IsFinishedAllMission() && _successMarkGo != null ) {
                _successMarkGo.SetActive( true );
                StartSuccessAnimation( _successMarkGo, OnCompleteSuccessTween );
            } else {
                ExpTween();
            }
        }

        private void OnCompleteSuccessTween()
        {
            // With a window prefab and a mission reward item, the item is added to the inventory
            // and shown in a modal; closing it is expected to call ExpTween. Otherwise the chain
            // goes straight on.
            if ( _resultBonusWindowPrefab && _battleResultVO.mission_reward_item != null ) {
                ResultBonusWindow resultBonusWindow = Instantiate( _resultBonusWindowPrefab ).GetComponent<ResultBonusWindow>();
                List<ItemVO> itemVOs;
                itemVOs = new List<ItemVO>();
                itemVOs.Add( _battleResultVO.mission_reward_item );
                App.proxy.inventoryProxy.AddItemVOs( itemVOs );
                resultBonusWindow.Initialize( _battleResultVO.mission_reward_item, ExpTween );
                WindowManager.OpenWithModal( resultBonusWindow );
            } else {
                ExpTween();
            }
        }

        private void ExpTween()
        {
            if( _expAnimation ) {
                // All gauges are inserted at time 0, so they run together and the flow completes
                // after the longest one.
                expTweenFlow = new GoTweenFlow();
                _gaugeIncreseSE.PlaySE();
                foreach( var listItem in _createdUnitListItems ) {
                    expTweenFlow.insert( 0, listItem.GetExpTween( _levelUpSE ) );
                }
                // The flow destroys itself on completion and hands control to
                // PlayKatagamiAnimation.
                expTweenFlow.setOnCompleteHandler( t => { PlayKatagamiAnimation(); t.destroy(); } );
                expTweenFlow.play();
            } else {
                PlayKatagamiAnimation();
            }
        }

        private void PlayKatagamiAnimation()
        {
            if ( _rewardKatagamiAnimation != null ) {
                // Plays the katagami animation only if a created item row holds a KATAGAMI item;
                // every other path continues straight to the item pops.
                if ( _createdItemListItems.Find( a => a._itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI ) != null ) {
                    var katagami = Instantiate( _rewardKatagamiAnimation ).GetComponent<RewardKatagamiAnimation>();
                    // Parented under the MovieManager instance, keeping local layout values
                    // because worldPositionStays is false.
                    katagami.transform.SetParent( MovieManager.instance.transform, false );
                    katagami.Initialize( OnCompleteExpTweenFlow );
                } else {
                    OnCompleteExpTweenFlow();
                }
            } else {
                OnCompleteExpTweenFlow();
            }
        }

        private void OnCompleteExpTweenFlow()
        {
            if( _createdItemListItems.Count > 0 ) {
                //itemsプレゼントボックスの色戻す
                if ( _createdItemListItems.Any( a => a._battleRewardItemVO.kind == BattleRewardItemVO.KIND_BONUS ) ) {
                    // Fades the bonus list back in at the same time as the pops start, and only if
                    // a bonus row exists.
                    SetBonusItemListVisible();
                }

                int index = 0;
                itemPopFlow = new GoTweenFlow();
                foreach( var listItem in _createdItemListItems ) {
                    var tween = listItem.ItemPop();
                    tween.setOnInitHandler( t => { _popItemSE.PlaySE(); } );
                    // Pops are staggered 0.25 s apart; the third row starts at 0.5 s. The pop
                    // sound plays as each tween initializes.
                    itemPopFlow.insert( index * 0.25F, tween );
                    index++;
                }
                itemPopFlow.setOnCompleteHandler( t => { OnCompleteItemPopTweenFlow(); t.destroy(); } );
                itemPopFlow.play();
            } else if ( _itemNothingTextGroup != null ) {
                // With no items, the "no items" text fades in before the final callback; without
                // that text the callback runs at once.
                StartCoroutine( DispItemNothingText( () => OnCompleteItemPopTweenFlow() ) );
            } else {
                OnCompleteItemPopTweenFlow();
            }
        }

        private void SetBonusItemListInvisible()
        {
            Color color = Color.white;
            // White with alpha 0: the RGB stays white so the later colorTo white only changes the
            // alpha.
            Color visibleColor = new Color( color.r, color.g, color.b, 0.0f );
            _bonusListContentImage.color = visibleColor;
            _bonusListTitleImage.color = visibleColor;
            _bonusItemListGO.SetActive( false );
        }

        private void SetBonusItemListVisible()
        {
            // Both fades last 0.25 s and destroy their tweens when finished.
            contentImageTween = _bonusListContentImage.colorTo(0.25f, Color.white);
            contentImageTween.setOnCompleteHandler(a => a.destroy());

            titleImageTween = _bonusListTitleImage.colorTo(0.25f, Color.white);
            titleImageTween.setOnCompleteHandler(a => a.destroy());
        }

        private void OnCompleteItemPopTweenFlow()
        {
            // Final step of the chain; it invokes the callback given to Initialize, which must not
            // be null by then.
            _completeItemPopTweenFlow.Invoke();
        }

        private void CreateUnitListItems( UnitVO unitVO, int exp )
        {
            BattleResultUnitListItem battleResultUnitListItem = Instantiate( _battleResultUnitListItemPrefab ).GetComponent<BattleResultUnitListItem>();
            // The reward exp is passed as is; BattleResultUnitListItem builds its own gauge from
            // it.
            battleResultUnitListItem.Initialize( unitVO, exp, _displayAvatarBonus );
            battleResultUnitListItem.transform.SetParent( _unitsListParent, false );

            _createdUnitListItems.Add( battleResultUnitListItem );
        }

        private void CreateItemListItems( BattleRewardItemVO battleRewardItemVO )
        {
            Transform parent;
            // Bonus rows go under the bonus list and every other row goes under the normal reward
            // list.
            if ( battleRewardItemVO.kind == BattleRewardItemVO.KIND_BONUS ) {
                parent = _bonusItemsParent;
            } else {
                parent = _rewardItemsParent;
            }

            BattleResultItemListItem battleResultItemListItem = Instantiate( _battleResultItemListItemPrefab ).GetComponent<BattleResultItemListItem>();
            battleResultItemListItem.Initialize( battleRewardItemVO );
            battleResultItemListItem.transform.SetParent( parent, false );

            _createdItemListItems.Add( battleResultItemListItem );
        }

        private void CreateMissionListItems()
        {
            // A missing area is looked up by the current battle's area code, but only if that
            // area's master has a nonzero mission_code; otherwise no missions are shown.
            var areaVO = _battleResultVO.areaVO;

            if ( areaVO == null ) {
                int areaCode = App.core.currentBattleVO.area_code;
                if ( App.core.areaMasterDic.ContainsKey( areaCode ) && App.core.areaMasterDic[areaCode].mission_code != 0 ) {
                    areaVO = App.core.playerVO.areas.Find( a => a.area_code == areaCode );
                    // When the player has no record of the area, an empty AreaVO with only its
                    // code is made. Either way it is stored on the battle result so later checks
                    // can read it.
                    if( areaVO == null ) {
                        areaVO = new AreaVO();
                        areaVO.area_code = areaCode;
                        _battleResultVO.areaVO = areaVO;
                    } else {
                        _battleResultVO.areaVO = areaVO;
                    }
                } else {
                    return;
                }
            }
            // Stops if the area's mission code has no mission master.
            if( !App.core.missionMasters.Keys.Contains( _battleResultVO.areaVO.master.mission_code ) ) {
                return;
            }
            MissionMasterVO missionMasterVO = App.core.missionMasters[_battleResultVO.areaVO.master.mission_code];

            //ミッション生成
            if( missionMasterVO.strictly ){//すべてみた
				// Strict masters show the extra row, which is flagged first-achieved when all
				// missions finish now, so StartAnimations plays its effect.
				_strictlyMissionItem.gameObject.SetActive(true);
                _strictlyMissionItem.Initialize( areaVO.AllMissionFinishedNow() );
                // All missions finished, but not all now: only the static achieved icon is shown.
                if( !areaVO.AllMissionFinishedNow() && areaVO.IsFinishedAllMission() ) {//「初めて」すべてみた
                    _strictlyMissionItem.SetAchivedIconActive();
                }
            }

            // Always three rows, in first, second and last order; the indexes 0 to 2 below depend
            // on this order.
            for( int i = 0; i < 3; i++ ) {
                MissionListItem missionListItem = Instantiate( _missionListItemPrefab ).GetComponent<MissionListItem>();
                if ( i == 0 ) {
                    missionListItem.Initialize( missionMasterVO.first_text, areaVO.first_mission_finished_now, !missionMasterVO.strictly );
                } else if ( i == 1 ){
                    missionListItem.Initialize( missionMasterVO.second_text, areaVO.second_mission_finished_now, !missionMasterVO.strictly );
                } else if ( i == 2 ) {
                    missionListItem.Initialize( missionMasterVO.last_text, areaVO.last_mission_finished_now, !missionMasterVO.strictly );
                }

                missionListItem.transform.SetParent( _missionListParent, false );

                _createdMissionListItems.Add( missionListItem );
            }

            // The same static icon on the strict row is set for non-strict masters when all
            // missions were finished before this result.
            if( !missionMasterVO.strictly && !areaVO.AllMissionFinishedNow() && areaVO.IsFinishedAllMission() ) {// 「初めて」すべてみた
				_strictlyMissionItem.SetAchivedIconActive();
            }
            // Missions finished earlier but not in this battle get the static achieved icon.
            if( !areaVO.first_mission_finished_now && areaVO.is_finished_first_mission ) {
                _createdMissionListItems[0].SetAchivedIconActive();
            }
            if( !areaVO.second_mission_finished_now && areaVO.is_finished_second_mission ) {
                _createdMissionListItems[1].SetAchivedIconActive();
            }
            if( !areaVO.last_mission_finished_now && areaVO.is_finished_last_mission ) {
                _createdMissionListItems[2].SetAchivedIconActive();
            }
        }

        private IEnumerator DispItemNothingText( Action callback )
        {
            _itemNothingTextGroup.alpha = 0;
            // WaitWhile runs the predicate once per frame, so the alpha rises by speed times frame
            // time until it reaches 1.
            yield return new WaitWhile( () =>
            {
                _itemNothingTextGroup.alpha += NOTHING_TEXT_DISP_SPEED * Time.deltaTime;
                return ( _itemNothingTextGroup.alpha < 1f );
            } ); // 1秒間待つ
            callback.Invoke();
        }
		void StartSuccessAnimation(GameObject go, Action callBack)
		{
			var image = go.GetComponent<Image> ();
			// The stamp starts invisible at three times its size.
			image.color = new Color (1, 1, 1, 0);
			go.transform.localScale = new Vector3 (3, 3, 1);

			// The shrink to scale 1 over 1.5 s with QuintIn and the fade to white over 1.5 s run
			// in parallel inside one flow.
			var scaleTween = go.transform.scaleTo(1.5f, 1f, GoEaseType.QuintIn, false);
			var fadeTween = image.colorTo(1.5f, Color.white);

			// After that flow a 0.25 s position shake plays, with the stamp sound at its start,
			// then a 1 s delay, about 2.75 s in total before the callback.
			GoTween shakeTween = Go.to (go.transform, 0.25f, new GoTweenConfig ().shake (new Vector3 (0.5F, 0.5f), GoShakeType.Position));
			shakeTween.setOnInitHandler (_=> {
				if(_stampSE != null) _stampSE.PlaySE();
			});
            GoTweenChain chain = new GoTweenChain();
			GoTweenFlow tweenFlow = new GoTweenFlow ();
			tweenFlow.insert (0, scaleTween);
			tweenFlow.insert (0, fadeTween);
			chain.append (tweenFlow);
			chain.append (shakeTween);
			chain.appendDelay (1);
			chain.setOnCompleteHandler (t => {
				t.destroy();
				callBack();
			});

            chain.play();
            go.SetActive (true);
        }

        public void DestroyTweens()
        {
            // Each stored tween is destroyed only if it was created; the ones that finished may
            // already have destroyed themselves.
            if (expTweenFlow != null) {
                expTweenFlow.destroy();
            }

            if (contentImageTween != null)
            {
                contentImageTween.destroy();
            }

            if (titleImageTween != null)
            {
                titleImageTween.destroy();
            }

            if (itemPopFlow != null) {
                itemPopFlow.destroy();
            }
        }
        #endregion
    }

    /// <summary>おかまいなしミッション表示</summary>
    public class StrictlyMissionItem : MonoBehaviour
    {
        /// <summary>
        /// Set by Initialize; StartAnimations plays AchieveEffect only when it is true.
        /// </summary>
        public bool isFirstAchieved { get; private set; }
        [SerializeField] GameObject _achieveEffectPrefab;
        [SerializeField] GameObject _achievedIcon;
        [SerializeField] GameObject _nonAchievedIcon;

        #region public
        public void Initialize( bool a_isFirstAchieved )
        {
            isFirstAchieved = a_isFirstAchieved;
        }

        public IEnumerator AchieveEffect()
        {
			GameObject effect = Instantiate( _achieveEffectPrefab );

            effect.transform.SetParent( transform, false );
            (effect.transform as RectTransform).anchoredPosition = new Vector2( -220f, 64f );
            _achievedIcon.SetActive( true );
            _nonAchievedIcon.SetActive( false );
            yield return new WaitForSeconds( 0.375f );
        }

        public void SetAchivedIconActive()
        {
            _achievedIcon.SetActive( true );
        }
        #endregion
    }
}
