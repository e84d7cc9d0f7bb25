/*
 * Runs the unit menu scene, where the player browses their units and opens the screens that change
 * them. The static Load starts the scene, and Initialize records which unit to reopen and whether
 * to start a tutorial. On entry, onEnterComplete fades the canvas in, builds the filtered and
 * sorted unit list, selects a unit and opens the status page. Selecting a unit refreshes the
 * shared detail panels through UpdateNowUnit. Callbacks from the level-up, evolve, enhancement,
 * key ring, emblem and skill screens replace _unitVO and call UpdateUnitScrollView and
 * UpdateNowUnit, so the list and panels stay on the same unit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using UniLinq;
using System.Runtime.CompilerServices;
using Jalriren.Core;
using Jalriren.SceneController;
using Scenes.Shared;
using Jalriren.VO;
using Scenes.UnitMenu;
using Scenes.UnitMenu.UnitsList;
using Jalriren.SwfMovieClip;
using Jalriren.UI;
using Jalriren.Sound;

namespace Jalriren.SceneController
{
	public class UnitMenuSceneController : SceneControllerBase
	{
		[SerializeField]
		SEContainer _pageSE;
		[SerializeField]
		GameObject _sortWindowPrefab;
		[SerializeField]
		GameObject _levelUpScreenPrefab;
		[SerializeField]
		GameObject _evolveScreenPrefab;
		[SerializeField]
		GameObject _levelUpAnimationScreen;
		[SerializeField]
		GameObject _enhancementScreenPrefab;
		[SerializeField]
		GameObject _soulIconPrefab;
		[SerializeField]
		GameObject _keyRingEquipScreenPrefab;
		[SerializeField]
		GameObject _skillSelectScreenPrefab;
		[SerializeField]
		GameObject _emblemEquipScreenPrefab;
		[SerializeField]
		Scenes.UnitMenu.UnitsList.UnitsListScrollView _unitsListScrollView;
		[SerializeField]
		Scenes.UnitMenu.UnitMenuCharChip _charChip;
		[SerializeField]
		Transform _rightButtonsParent;
		[SerializeField]
		CutInOut _faceSceneCutin;

		[SerializeField]
		StatusModule _statusModule;
		[SerializeField]
		Button _statusButton;
		[SerializeField]
		GameObject _statusGO;

		[SerializeField]
		Button _skillButton;
		[SerializeField]
		SkillModule _SkillModule;

		[SerializeField]
		Button _profileButton;
		[SerializeField]
		GameObject _profileGO;
		[SerializeField]
		Button _avatarButton;
		[SerializeField]
		AvatarModule _avatarModule;

		[SerializeField]
		ProfileModule _profileModule;
		[SerializeField]
		GameObject _information;
		[SerializeField]
		Transform _soulIconParent;

		[SerializeField]
		Scenes.Shared.UnitFilterList _filterList;
		[SerializeField]
		Text _nameText;
		[SerializeField]
		Text _evolveNum;
		[SerializeField]
		Scenes.Shared.KatagamiIcon _katagamiIcon;
		[SerializeField]
		Text _sortKindText;
		[SerializeField]
		Text _sortAcsendingText;
		[SerializeField]
		GameObject _enhancementBadge;
		[SerializeField]
		GameObject _evolveBadge;
		/// <summary>
		/// A single highlight object that SetSelectedUnitFrame moves under whichever row is
		/// selected.
		/// </summary>
		[SerializeField]
		GameObject _currentUnitFrame;


		[SerializeField]
		GameObject _moreStatusButon;
		/// <summary>
		/// Its alpha is kept equal to _canvasAlpha by the subscription made in Awake, so the scene
		/// stays invisible until FadeIn runs.
		/// </summary>
		[SerializeField]
		CanvasGroup _clearCanvasUntilLoadEnd;
		/// <summary>
		/// Running fade tween, or null; FadeIn destroys an older one first, so two tweens never
		/// drive _canvasAlpha at once.
		/// </summary>
		GoTween _canvasAlphaTween;
		KeyRingEquipScreen _keyRingEquipScreen;
		LevelUpScreen _levelUpScreen;
		SkillSelectScreen _skillSelectScreen;
		EmblemEquipScreen _emblemEquipScreen;

		/// <summary>
		/// Handles of the two asset loads started by SetCenterCharChipAndFaceScene;
		/// DisposeSubscriptions drops them before a different unit is loaded.
		/// </summary>
		System.IDisposable _charChipLoadSubscription;
		System.IDisposable _faceSceneLoadSubscription;

		/// <summary>
		/// Counts unit switches since the last asset bundle memory release; it is reset on each
		/// scene entry.
		/// </summary>
		int _clickCount = 0;
		Jalriren.VO.UnitVO _warpToMapUnitVO; // 次のシーンで式姫詳細を開く式姫。シーンを遷移しない場合はnull
		Jalriren.VO.UnitVO _tutorialUnitVO; // チュートリアルで開く式姫
		Jalriren.VO.UnitVO _unitVO; // 表示している式姫詳細

		[SerializeField]
		Jalriren.Sound.SEContainer _openEnhanceWindowSE;

		/// <summary>
		/// The enhancement screen last opened by OnClickEnhancementButton; while it is non-null,
		/// UpdateOpenedEnhanceScreen re-initializes it for every newly selected unit.
		/// </summary>
		EnhancementScreen _enhancementScreen;

		public override string sceneName { get { return "UnitMenu" ; } }
		public override System.Action returnThisScene
		{
			get
			{
				// Reloads this scene with onClickReturn set, so Initialize keeps _warpToMapUnitVO
				// and entry reopens that unit with its enhancement screen; with no remembered unit
				// the first list entry is shown.
				return () => 
				{
					if (_warpToMapUnitVO == null)
					{
						Load(null, true);
					}
					else
					{
						Load(_warpToMapUnitVO, true);
					}
				};
			}
		}
	
		public override bool ableToReturnButton { get { return true; } }

		/// <summary>
		/// Starts at 0 so the canvas group is transparent before the first FadeIn.
		/// </summary>
		UniRx.ReactiveProperty<float> _canvasAlpha = new UniRx.ReactiveProperty<float>(0);

		protected override void Awake()
		{
			base.Awake();

			_canvasAlpha.Value = 0;

			_canvasAlpha
				.Subscribe(a => 
				{
					_clearCanvasUntilLoadEnd.alpha = a;
				})
				;

			// Hides the canvas again on quit, so the next entry fades in from transparent.
			onQuitComplete += () => 
			{
				_canvasAlpha.Value = 0;
			};

			onEnterComplete += () => 
			{
				_clickCount = 0;

				FadeIn();

				UpdateUnitScrollView();

				// The filter list is initialized before a unit is selected; changing a filter
				// later rebuilds the list through the same UpdateUnitScrollView path.
				_filterList.Initialize(() => 
				{
					UpdateUnitScrollView();
				});

				UpdateUnitScrollView();

				// Picks the unit to show, in this order of priority: the tutorial unit, then the
				// default when no unit was remembered, then the remembered unit with its
				// enhancement screen opened.
				if (_tutorialUnitVO != null)
				{
					OnClickUnitsListItem(_tutorialUnitVO);
				}
				else
				{
					if (_warpToMapUnitVO == null)
					{
						// 起動時は先頭の式姫を表示
						if (_unitsListScrollView._unitsItemList.Count != 0)
						{
							// If the filter leaves the list empty, the first unit of
							// App.core.unitVOs is shown instead; this still indexes element 0, so
							// it needs at least one unit in the core list.
							OnClickUnitsListItem(_unitsListScrollView._unitsItemList[0].unitVO);
						}
						else
						{
							OnClickUnitsListItem(App.core.unitVOs[0]);
						}
					}
					else
					{
						OnClickUnitsListItem(_warpToMapUnitVO);
						OnClickEnhancementButton();
					}
				}

                // ステータス画面を開く
                OnClickStatusButton();

				// Both one-shot targets are cleared after use, so a later entry without a new
				// Initialize falls back to the first list entry.
				_warpToMapUnitVO = null;
                _tutorialUnitVO = null;
				_information.gameObject.SetActive(true);
			};
		}

		/// <summary>
		/// Tweens _canvasAlpha.Value from its current value to 1 over 0.2 seconds; the Awake
		/// subscription copies every step into the canvas group's alpha, and the completion handler
		/// frees the tween.
		/// </summary>
		void FadeIn()
		{
			if (_canvasAlphaTween != null)
			{
				_canvasAlphaTween.destroy();
				_canvasAlphaTween = null;
			}

			GoTweenConfig goTweenConfig = new GoTweenConfig();

			goTweenConfig.floatProp("Value", 1.0f, false);
			
			_canvasAlphaTween = Go.to(_canvasAlpha, 0.2f, goTweenConfig);

			_canvasAlphaTween.play();

			_canvasAlphaTween.setOnCompleteHandler(t => 
			{
				_canvasAlphaTween.destroy();
				_canvasAlphaTween = null;
			});
		}

		/// <summary>
		/// Loads the scene asynchronously and calls Initialize on the new controller once it
		/// exists. A unit passed with onClickReturn left false is discarded: for example,
		/// Load(unit) shows the first list entry, while Load(unit, true) reopens that unit.
		/// </summary>
		public static void Load(Jalriren.VO.UnitVO warpToMapUnitVO = null, bool onClickReturn = false)
		{
			SceneLoader.Instance.LoadSceneAsync("UnitMenu", c => {}, c => 
			{
				var consistanceController = c as UnitMenuSceneController;
				consistanceController.Initialize(warpToMapUnitVO, onClickReturn);
			}, true, true, false);
		}

		void Initialize(Jalriren.VO.UnitVO warpToMapUnitVO, bool onClickReturn)
		{
			_warpToMapUnitVO = null;
			if (onClickReturn && warpToMapUnitVO != null)
			{
				_warpToMapUnitVO = warpToMapUnitVO;
			}

            // While tutorial 101 is not yet unlocked, the unit with shikihime_code 606 is queued
            // for selection on entry, and touch is blocked until the tutorial's second callback
            // turns it off again; if no such unit exists, Find returns null and the normal
            // selection runs.
            if(false == App.core.playerVO.IsUnlockTutorial(101))
            {
                _tutorialUnitVO = Jalriren.Core.App.core.unitVOs.Find(x => x.shikihime_code == 606);
                    
                TutorialPlayer.Instance.SetNotTouchModal(true);

                AppProxy.Instance.tutorialProxy.Show(101, 
                    (tutorialVO) => {                        
                        // Before the tutorial plays, the key ring sort state is reset to type 0,
                        // not ascending.
                        Jalriren.Core.SavableSingleton<Jalriren.Core.SortStatus>.Instance.keyRing_sort_is_ascending = false;
                        Jalriren.Core.SavableSingleton<Jalriren.Core.SortStatus>.Instance.keyRing_sort_type = 0;
                        TutorialPlayer.Instance.Init(tutorialVO, null);
                    }, 
                    ()=>
                    {
                        TutorialPlayer.Instance.SetNotTouchModal(false);
                    });
            }

		}

        /// <summary>
        /// 式姫リストを更新する
        /// </summary>
        void UpdateUnitScrollView(bool fixPos = true, bool isInit = true)
        {
            // Refreshes the sort labels, then rebuilds the item list. With isInit true the scroll
            // view is re-initialized, and fixPos is passed on to it. With isInit false the view
            // calls SetScrollPos with the current _unitVO; callers use this after changing a unit
            // so the list stays on that unit.
            UnitSortWindow.SetSortText(_sortKindText, _sortAcsendingText);
            var unitsListItemVOs = BuildUnitsListItemVOs();

            if (isInit)
            {
                _unitsListScrollView.Init(unitsListItemVOs, fixPos);
            }
            else
            {
                _unitsListScrollView.SetScrollPos(_unitVO, unitsListItemVOs);
            }
        }

		/// <summary>
		/// Filters App.core.unitVOs, sorts the result with the current sort settings, and wraps
		/// each unit in an item whose click and select callbacks lead back to this controller; only
		/// the entry equal to _unitVO is marked selected.
		/// </summary>
		List<UnitsListItemVO> BuildUnitsListItemVOs()
		{
			var units = _filterList.GetFilteredList(App.core.unitVOs, true);
			units = UnitSortWindow.GetSortedList(units);

			var unitsListItemVOs = new List<UnitsListItemVO>();
			foreach (var unitVO in units)
			{
				var vo = new UnitsListItemVO();
				vo.unitVO = unitVO;

				vo.onClick = OnClickUnitsListItem;
				vo.onSelected = SetSelectedUnitFrame;

                if(_unitVO == unitVO)
                {
                    vo.isSelected = true;
                }
                else
                {
                    vo.isSelected = false;
                }

				unitsListItemVOs.Add(vo);
			}

			return unitsListItemVOs;
		}

        public void OnClickSortAcsendingButton()
        {
            UnitSortWindow.SortAcsendingChange();
            UpdateUnitScrollView();
        }

		/// <summary>
		/// Central selection path for a unit row. While a level-up screen exists, a click also
		/// retargets that screen, and units already at max_level are refused with a message before
		/// anything else changes.
		/// </summary>
		void OnClickUnitsListItem(UnitVO unitVO)
		{
			if (_levelUpScreen != null)
			{
				if (unitVO.job_level >= unitVO.max_level)
				{
					// レベル上限
					string mes = "その式姫のLvは上限に達しています。\n\nプレイヤーRANKをあげると\n式姫のLv上限もあげることができます。\n";
					WindowManager.OpenWithModal(ConfirmWindow.Build("確認", mes, null, "閉じる"));
					return;
				}
				_statusModule.SetData(unitVO);
				_levelUpScreen.OnClickUnitsListItem(unitVO);
			}

			// Clicking the unit already shown only does the level-up part above; the rest is
			// skipped, so the face and chip are not reloaded.
			if (_unitVO != null
			    && _unitVO.id == unitVO.id)
			{
				// すでにその式姫を表示している
				return;
			}

			// Pending loads for the previous unit are dropped before the new loads below overwrite
			// the subscription fields.
			DisposeSubscriptions();
			CheckUnitClickCountAndReleaseMemory();

			_unitVO = unitVO;

			_faceSceneCutin.transform.DestroyAllChild();
			SetCenterCharChipAndFaceScene(_unitVO);

			UpdateNowUnit();

			_nameText.text = unitVO.name;

			UpdateOpenedEnhanceScreen();

			_katagamiIcon.Initialize(_unitVO);

			// The avatar callback looks the unit up again by id in App.core.unitVOs, so it passes
			// the core list's current entry rather than the captured one.
			_avatarModule.Initialize(_unitVO, () => 
            {
                OnClickAvatarListItem(Jalriren.Core.App.core.unitVOs.Find(a => a.id == _unitVO.id));
            });

			// Each optional equip or skill screen, if one has been opened, is retargeted to the
			// new unit so it keeps matching the detail panels.
			if (_keyRingEquipScreen != null)
			{
				_keyRingEquipScreen.OnClickUnitsListItem(unitVO);
			}

			if (_emblemEquipScreen != null)
			{
				_emblemEquipScreen.OnClickUnitsListItem(unitVO);
			}

			if (_skillSelectScreen != null)
			{
				_skillSelectScreen.Initialize(unitVO, vo => 
				{
					_SkillModule.Initialize(vo);
				});
			}

            // Moves the highlight to the row of the new unit if that row exists; otherwise the
            // highlight is hidden rather than left on a stale row.
            UnitsListItem uli = _unitsListScrollView._unitsItemList.FirstOrDefault(a => a.unitVO == _unitVO);
            if (uli != null)
            {
                SetSelectedUnitFrame(uli.gameObject);
            }
            else
            {
                // なし表示になる可能性をケア
                if (_currentUnitFrame != null)
                {
                    _currentUnitFrame.SetActive(false);
                }
            }

            // After the row flags update, the enhancement and evolve badges show whether the new
            // unit can enhance or evolve.
            _unitsListScrollView.UpdateTableDataIsSelected(_unitVO);

            // 御霊強化バッジ
			_enhancementBadge.SetActive(_unitVO.CanEnhance());

            // 絆バッジ
			_evolveBadge.SetActive(_unitVO.CanEvolve());
		}

		/// <summary>
		/// Releases asset bundle memory every eleventh unit switch: calls 1 to 10 only increment
		/// the counter, and call 11 makes it 11, which is above 10, so memory is released and the
		/// counter returns to 0.
		/// </summary>
		void CheckUnitClickCountAndReleaseMemory()
		{
			_clickCount++;
			if (_clickCount > 10)
			{
				SceneLoader.Instance.ReleaseAssetBundleMemory();
				_clickCount  = 0;
			}
		}

		/// <summary>
		/// Keeps an enhancement screen that is still referenced in step with the newly selected
		/// unit. The first callback remembers the unit for returnThisScene, and the second swaps in
		/// the enhanced unit and refreshes the list and panels. If the new unit is already at the
		/// top enhancement level, ScreenManager.Return is called and a notice is shown.
		/// </summary>
		void UpdateOpenedEnhanceScreen()
		{
			if (_enhancementScreen != null)
			{
				_enhancementScreen.Initialize(_unitVO, () => {
					_warpToMapUnitVO = _unitVO;
				},
				(newUnitVO) => {
					_unitVO = newUnitVO;
                    UpdateUnitScrollView(true, false);
					UpdateNowUnit();

					// 御霊強化バッジ
					_enhancementBadge.SetActive(_unitVO.CanEnhance());

				});

				if (_enhancementScreen.enhancementLevelIsMax)
				{
					// 御霊強化が上限
					ScreenManager.Return();
					ConfirmWindow win = ConfirmWindow.Build("確認", "御霊強化レベルが上限に達しています", null, "閉じる");
					WindowManager.OpenWithModal(win, true);
				}
			}
		}

		/// <summary>
		/// Starts two asset bundle loads for the unit, a face image and a chip movie clip, and
		/// keeps both handles for DisposeSubscriptions. The face is parented under the cut-in,
		/// which is placed at (-700, -30) and faded in over 0.3 seconds toward a target 700 to the
		/// right, at (0, -30).
		/// </summary>
		void SetCenterCharChipAndFaceScene(UnitVO unitVO)
		{
			// 顔画像のロード
			_faceSceneLoadSubscription = SceneLoader.Instance.LoadAssetBundleAsync(unitVO.face_scene_image_path, asset =>
			{
				var go = Instantiate((GameObject)asset);
				go.transform.SetParent(_faceSceneCutin.transform, false);
				_faceSceneCutin.transform.GetRectTransform().anchoredPosition = Vector2.up * -30f + Vector2.left * 700; // アニメ開始位置

				_faceSceneCutin.StartFadeIn(0.3f, _faceSceneCutin.transform.GetRectTransform().anchoredPosition + Vector2.right * 700, true);
			});

			// ほんへさんのロード
			_charChip.gameObject.SetActive(false);
			// The chip stays hidden from the start of the load until its movie clip arrives and is
			// passed to Initialize.
			_charChipLoadSubscription = SceneLoader.Instance.LoadAssetBundleAsync(unitVO.chip_path, asset =>
			{
				var movieClip = (asset as GameObject).GetComponent<MovieClipAsset>();

				_charChip.gameObject.SetActive(true);
				_charChip.Initialize(movieClip);
			});
		}

		/// <summary>
		/// Re-parents the highlight under the row and makes it the first sibling; Unity UI draws
		/// earlier siblings first, so it sits behind the row's content. A null row or a missing
		/// frame changes nothing.
		/// </summary>
		void SetSelectedUnitFrame(GameObject parent)
		{
			if (parent != null && _currentUnitFrame != null)
			{
				_currentUnitFrame.SetActive(true);
				_currentUnitFrame.transform.SetParent(parent.transform, false);
				_currentUnitFrame.transform.SetAsFirstSibling();
			}
		}

		/// <summary>
		/// Redraws every detail panel from _unitVO: status, skill, profile, power, soul icons,
		/// pattern count and avatar. Callers must set _unitVO first.
		/// </summary>
		void UpdateNowUnit()
		{
			// ステータス
			_statusModule.SetData(_unitVO);

			// スキル
			_SkillModule.Initialize(_unitVO);

			// プロフィール
			_profileModule.Initialize(_unitVO);


            // 戦闘力の更新
			_information.FindDeep("PowerValue").GetComponent<Text>().text = _unitVO.power.ToString();

			// 御霊の色
			_soulIconParent.DestroyAllChild();

			// enhancement_code gives an enhancement master, whose level keys the grade master; the
			// icons then list every grade master entry with the same grade.
			var nowEnhancementGrade = App.core.enhancemetnGradeMasterDic[App.core.enhancementMasterDic[_unitVO.enhancement_code].level];
			
			var lst = Enumerable.Where(App.core.enhancemetnGradeMasterDic.Values, vo => vo.grade == nowEnhancementGrade.grade).ToList();
			
			var loader = SceneLoader.Instance;

			foreach (var vo in lst)
			{
				var soulIcon = Instantiate(_soulIconPrefab);

				// ランクに合わせた御霊をロードする
				var texture = loader.uiAssets.iconSoul[6];

				// An icon uses the grade's own texture when the current level has reached that
				// entry's level, and the texture at index 6 otherwise. For example, at level 5
				// with grade entries at levels 4, 5 and 6, the first two icons use the grade
				// texture and the third uses index 6.
				if (nowEnhancementGrade.level >= vo.level)
				{
					// 御霊強化のランクが一致
					texture = loader.uiAssets.iconSoul[nowEnhancementGrade.grade];
				}

				soulIcon.FindDeep("Image").GetComponent<RawImage>().texture = texture;
				soulIcon.transform.SetParent(_soulIconParent, false);
			}

			// 型紙枚数の更新
			if (_unitVO.rarity < 5)
			{
				// Units below rarity 5 show owned versus required soul items, such as "3/10" for 3
				// owned and 10 required; a missing item counts as 0, and the counter is hidden
				// from rarity 5 up.
				var item = App.core.items.FirstOrDefault(vo => vo.master.kind == (int)ItemMasterVO.ITEM_KIND.SHIKIHIME_SOUL && vo.master.kind_code == _unitVO.shikihime_code);
				var count = 0;
				if (item != null)
				{
					count = item.num;
				}

				_evolveNum.transform.parent.gameObject.SetActive(true);
				_evolveNum.text = count.ToString() + "/" + _unitVO.required_soul_num_to_evolve.ToString();
			}
			else
			{
				_evolveNum.transform.parent.gameObject.SetActive(false);
			}

			if (_avatarModule != null)
			{
				_avatarModule.Initialize(_unitVO, () => 
				{
					OnClickAvatarListItem(Jalriren.Core.App.core.unitVOs.Find(a => a.id == _unitVO.id));
				});
			}
		}

		void DisposeSubscriptions()
		{
			if (_charChipLoadSubscription != null)
			{
				_charChipLoadSubscription.Dispose();
				_charChipLoadSubscription = null;
			}

			if (_faceSceneLoadSubscription != null)
			{
				_faceSceneLoadSubscription.Dispose();
				_faceSceneLoadSubscription = null;
			}
		}

		public void OnClickLevelUpButton()
		{
			// The gate compares the unit's level with the player's rank; below it, the status page
			// opens with the more-status button hidden, and the level-up screen previews gains
			// through ShowLevelUpDiff until its close callback hides the preview and restores the
			// button.
			if (_unitVO.job_level >= Jalriren.Core.App.core.playerVO.rank)
			{
				// レベル上限
				string mes = "式姫のLvが上限に達しました。\n\nプレイヤーRANKをあげると\n式姫のLv上限もあげることができます。\n";
				WindowManager.OpenWithModal(ConfirmWindow.Build("確認", mes, null, "閉じる"));
			}
			else
			{
				// ステータス画面を開く
				OnClickStatusButton();
				_moreStatusButon.SetActive(false);
				_levelUpScreen = Instantiate(_levelUpScreenPrefab).GetComponent<LevelUpScreen>();
				_levelUpScreen.Initialize(
					_unitVO,
					_statusModule.ShowLevelUpDiff,
					OnClickLevelUpDecide,
					() => 
					{
						_statusModule.HideLevelUpDiff();
						_moreStatusButon.SetActive(true);
					});

				ScreenManager.Open(_levelUpScreen, true);
			}
		}

		/// <summary>
		/// The old level is captured before the request so the animation screen can show the change
		/// from it to the new level. On success a voice is loaded and played, then the animation
		/// opens and _unitVO is replaced before the list and panels refresh.
		/// </summary>
		void OnClickLevelUpDecide(UnitVO unitVO, int useMoney)
		{
			int beforejobLevel = unitVO.job_level;

			App.proxy.unitProxy.LevelUpWithMoney(unitVO, useMoney, (newUnitVO) => 
			{
                VoiceMasterVO.LoadVoice(7, 0, 0, voice =>
                {
                    SoundManager.Instance.PlayVoice(voice.voice_path);

                    var animationScreen = Instantiate(_levelUpAnimationScreen).GetComponent<LevelUpAnimationScreen>();
                    animationScreen.transform.SetParent(this.transform, false);
                    animationScreen.Initialize(newUnitVO, beforejobLevel);

                    ScreenManager.Open(animationScreen, true, false);

                    _statusModule.SetData(newUnitVO);
                    _unitVO = newUnitVO;
                    UpdateUnitScrollView(true, false);
                    UpdateNowUnit();
                }, true);

			}, null);
		}

		/// <summary>
		/// The soul item count decides the branch. Rarity 5 or higher cannot evolve, and too few
		/// items also ends here; both offer a jump to CharMapSceneController for this unit.
		/// Otherwise the evolve screen opens.
		/// </summary>
		void OnClikEvolveButton()
		{
			var item = App.core.items.FirstOrDefault(vo => vo.master.kind == (int)ItemMasterVO.ITEM_KIND.SHIKIHIME_SOUL && vo.master.kind_code == _unitVO.shikihime_code);
			int num = 0;
			if (item != null)
			{
				num = item.num;
			}

			if (_unitVO.rarity >=5)
			{
				YesNoWindow win = YesNoWindow.Build("確認", _unitVO.name + "はこれ以上進化できません。", () => 
				{
					CharMapSceneController.Load(_unitVO.shikihime_code);

				}, null, "絆語りへ", "戻る", true);
				WindowManager.OpenWithModal(win, true);
			}
			else if (num < _unitVO.required_soul_num_to_evolve)
			{
				YesNoWindow win = YesNoWindow.Build("確認", "進化に必要な枚数の型紙を所持していません。\n型紙は式姫絆語りのバトルで入手出来る事があります。", () => 
				{
					CharMapSceneController.Load(_unitVO.shikihime_code);
				}, null, "絆語りへ", "戻る", true);
				WindowManager.OpenWithModal(win, true);
			}
			else
			{
				int before_code = _unitVO.appearance_code;

				var win = Instantiate(_evolveScreenPrefab).GetComponent<EvolveScreen>();
				win.Initialize (_unitVO, unitVO => 
				{
					_unitVO = unitVO;
					_statusModule.SetData(_unitVO);
                    UpdateUnitScrollView(true, false);
					UpdateNowUnit();

					// The face and chip are reloaded only when evolving changed appearance_code,
					// to avoid reloading identical assets.
					if (before_code != _unitVO.appearance_code)
					{
						_faceSceneCutin.transform.DestroyAllChild();
						SetCenterCharChipAndFaceScene(_unitVO);
					}

					_evolveBadge.SetActive(_unitVO.CanEvolve());
				});

				ScreenManager.Open(win);
			}
		}

		/// <summary>
		/// The screen is built and initialized before it is shown because enhancementLevelIsMax is
		/// read from the initialized screen. At the maximum level the instance is destroyed and a
		/// notice is shown instead.
		/// </summary>
		public void OnClickEnhancementButton()
		{
			_enhancementScreen = null;
			_enhancementScreen = Instantiate(_enhancementScreenPrefab).GetComponent<EnhancementScreen>();
			_openEnhanceWindowSE.PlaySE();

			// Remembers the unit so that returning to this scene reloads it and, on entry, reopens
			// this screen.
			_enhancementScreen.Initialize(_unitVO, () => {
				_warpToMapUnitVO = _unitVO;
			},
			(newUnitVO) => {
				_unitVO = newUnitVO;
				UpdateUnitScrollView(true, false);
				UpdateNowUnit();

				// 御霊強化バッジ
				_enhancementBadge.SetActive(_unitVO.CanEnhance());

			});

			if (!_enhancementScreen.enhancementLevelIsMax)
			{
				ScreenManager.Open(_enhancementScreen);
			}
			else
			{
				// 御霊強化が上限
				Destroy(_enhancementScreen.gameObject);
				_enhancementScreen = null;
				ConfirmWindow win = ConfirmWindow.Build("確認", "御霊強化レベルが上限に達しています", null, "閉じる");
				WindowManager.OpenWithModal(win, true);
			}
		}

		public void OnClickKeyRingsButton()
		{
			_keyRingEquipScreen = Instantiate(_keyRingEquipScreenPrefab).GetComponent<KeyRingEquipScreen>();
			// Opens key rings for this unit with -1 as the third argument. The callback re-reads
			// the unit by id from App.core.unitVOs and refreshes skills, the list and the panels.
			_keyRingEquipScreen.Initialize(_unitVO, App.core.playerVO.keyRings, -1, unitVO => 
			{
                _unitVO = App.core.unitVOs.Find(x => x.id == unitVO.id);
                _SkillModule.Initialize(_unitVO);
				UpdateUnitScrollView(true, false);
				UpdateNowUnit();
			});

			ScreenManager.Open(_keyRingEquipScreen);
		}

		public void OnClickEmblemButton()
		{
			_emblemEquipScreen = Instantiate(_emblemEquipScreenPrefab).GetComponent<EmblemEquipScreen>();

			// Passes the emblem whose unit_id matches the current unit, or null when that unit has
			// none equipped.
			var emblemVO = App.core.playerVO.emblems.FirstOrDefault(vo => vo.unit_id == _unitVO.id);

			_emblemEquipScreen.Initialize(_unitVO, emblemVO, unitVO => 
			{
                _unitVO = App.core.unitVOs.Find(x => x.id == unitVO.id);
				UpdateUnitScrollView(true, false);
				UpdateNowUnit();
			});

			ScreenManager.Open(_emblemEquipScreen);
		}

		public void OnClickSelectSkillButton()
		{
			_skillSelectScreen = Instantiate(_skillSelectScreenPrefab).GetComponent<SkillSelectScreen>();
			_skillSelectScreen.Initialize(_unitVO, (vo) =>
			{
				_SkillModule.Initialize(vo);
			});

			ScreenManager.Open(_skillSelectScreen);
		}

		/// <summary>
		/// Changing sort settings rebuilds the whole list through UpdateUnitScrollView with default
		/// arguments.
		/// </summary>
		public void OnClickSortButton()
		{
			var sortWindow = Instantiate(_sortWindowPrefab).GetComponent<UnitSortWindow>();
			sortWindow.Initialize(
				() => 
				{
					UpdateUnitScrollView();
				});

			WindowManager.OpenWithModal(sortWindow, true);
		}

		// ステータスボタン押下
		public void OnClickStatusButton()
		{
			// Each page button follows the same pattern: play the page sound, reset every page,
			// then mark the chosen button bright and move it under its module's parent. Status and
			// profile show _information again, while skill and avatar leave it hidden.
			_pageSE.PlaySE();
			SetInactiveAllPage();

			_statusButton.GetComponent<Image>().material = SceneLoader.Instance.materials.bright;
			_statusButton.transform.SetParent(_statusModule.transform.parent, false);

			_information.SetActive(true);
			_statusGO.SetActive(true);
		}

		// スキルボタン押下
		public void OnClickSkillButton()
		{
			_pageSE.PlaySE();
			SetInactiveAllPage();

			_SkillModule.gameObject.SetActive(true);
			_skillButton.GetComponent<Image>().material = SceneLoader.Instance.materials.bright;
			_skillButton.transform.SetParent(_SkillModule.transform.parent, false);

			_SkillModule.Initialize(_unitVO);
		}

		// プロフィールボタン押下
		public void OnClikProfileButton()
		{
			_pageSE.PlaySE();
			SetInactiveAllPage();

			_profileButton.GetComponent<Image>().material = SceneLoader.Instance.materials.bright;
			_profileButton.transform.SetParent(_profileModule.transform.parent, false);

			_information.SetActive(true);
			_profileGO.SetActive(true);
		}

		public void OnClickAvatarButton()
		{
			_pageSE.PlaySE();
			SetInactiveAllPage();
		
			_avatarModule.gameObject.SetActive(true);
			_avatarButton.GetComponent<Image>().material = SceneLoader.Instance.materials.bright;
			_avatarButton.transform.SetParent(_avatarModule.transform.parent, false);

			// The avatar list's callback resolves the current unit by id from App.core.unitVOs and
			// passes it to OnClickAvatarListItem.
			_avatarModule.Initialize(_unitVO, () => 
				{
					OnClickAvatarListItem(Jalriren.Core.App.core.unitVOs.Find(a => a.id == _unitVO.id));
				});
		}

		public void OnClickFavoriteButton()
		{
			// Toggles the favorite flag through the unit proxy; on success the panels are redrawn
			// and the table is updated in place from freshly built items, without re-initializing
			// the scroll view.
			if (_unitVO.favorited)
			{
				// 気に入り解除
				App.proxy.unitProxy.SetUnFavorite(_unitVO, () => 
				{
					UpdateNowUnit();
					_unitsListScrollView.UpdateTable(BuildUnitsListItemVOs());
				}, null);
			}
			else
			{
				// 気に入り登録
				App.proxy.unitProxy.SetFavorite(_unitVO, () =>
				{
					UpdateNowUnit();
					_unitsListScrollView.UpdateTable(BuildUnitsListItemVOs());
				}, null);
			}
		}

		/// <summary>
		/// Works like unit selection but without the same-unit check or screen retargeting; it
		/// updates the row data for the unit and refreshes the support unit face icon on the main
		/// overlay.
		/// </summary>
		void OnClickAvatarListItem(Jalriren.VO.UnitVO unitVO)
		{
			_unitVO = unitVO;

			DisposeSubscriptions();
			CheckUnitClickCountAndReleaseMemory();

			_unitVO = unitVO;

			_faceSceneCutin.transform.DestroyAllChild();
			SetCenterCharChipAndFaceScene(_unitVO);

			UpdateNowUnit();

			_katagamiIcon.Initialize(_unitVO);
			_unitsListScrollView.UpdateTableData(_unitVO);
			Jalriren.Core.SceneLoader.Instance.mainOverlay.SetSupportUnitFaceIconAsync();
		}

		// 各ページのActiveを非表示に
		void SetInactiveAllPage()
		{
			// Returns all four page buttons to _rightButtonsParent with no material and hides
			// every page, including _information, so exactly one page can then be turned on.
			_statusButton.GetComponent<Image>().material = null;
			_statusButton.transform.SetParent(_rightButtonsParent, false);

			_skillButton.GetComponent<Image>().material = null;
			_skillButton.transform.SetParent(_rightButtonsParent, false);

			_profileButton.GetComponent<Image>().material = null;
			_profileButton.transform.SetParent(_rightButtonsParent, false);

			_avatarButton.GetComponent<Image>().material = null;
			_avatarButton.transform.SetParent(_rightButtonsParent, false);

			_statusGO.SetActive(false);
			_SkillModule.gameObject.SetActive(false);
			_profileGO.SetActive(false);
			_avatarModule.gameObject.SetActive(false);
			
			_information.SetActive(false);
		}

		protected override void OnQuitCompleteLocal()
		{
			// Cleanup on quit goes through Dispose, which here only forwards to the base class.
			Dispose();
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
