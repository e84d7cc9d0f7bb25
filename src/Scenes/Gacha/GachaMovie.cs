/*
 * Runs the gacha result presentation as a state machine kept in _state: an intro video picked by
 * the best rarity among the shown rewards, then one chip per reward, then a reveal for each reward
 * in turn, then the result list, an optional stopper sequence, a costume list, unit stories, and
 * finally a fade-out that destroys the object. Update drives the first phases from a timer that
 * Initialize resets, so Initialize must run first. Taps (OnClickMovie) and the skip button
 * (OnClickSkipAllButton) move things forward for each state. Coroutines poll the shared flags
 * _skip_motion and _skipCutIn instead of being stopped. Unit stories and their asset bundles load
 * in parallel from the start.
 */
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
	public class GachaMovie : MonoBehaviour
	{
		/// <summary>
		/// Phases of the presentation. Initialize sets MOVIE, chip creation sets KATAGAMI,
		/// RewardMotions sets MOTION, SetList and OpenGachaStopperList set LIST, SetAvatarList sets
		/// AVATARLIST, OnClickList sets STORY, GachaStopperEffect sets STOPPER and AnimationClose
		/// sets CLOSING. Both input handlers switch on this value, and in CLOSING they do nothing.
		/// </summary>
		enum STATE
		{
			MOVIE,
			KATAGAMI,
			MOTION,
			CUT_IN,
			LIST,
			AVATARLIST,
			STORY,
			STOPPER,
			CLOSING
		}

		/// <summary>
		/// Parents for spawned objects. ClearKatagami, ClearRewardIcons, ClearCutIn and ClearEffect
		/// empty these same parents when everything is skipped.
		/// </summary>
		[SerializeField] GameObject _katagamiParentGO = null;
		[SerializeField] GameObject _cutInParentGO = null;
		[SerializeField] GameObject _iconParentGO = null;
		[SerializeField] GameObject _listGO = null;
		[SerializeField] GameObject _storyGO = null;
		[SerializeField] GameObject _effectParentGO = null;
		[SerializeField] GameObject _subWindowGO = null;
		[SerializeField] GameObject _cutInNormalPrefab = null;
		[SerializeField] GameObject _cutInRarePrefab = null;
		[SerializeField] GameObject _cutInStopperPrefab = null;
		[SerializeField] GameObject _cutInAvatarPrefab = null;
		[SerializeField] GameObject _gachaKeyRingTicketEffectPrefab = null;
		[SerializeField] GameObject _gachaAvatarLevelUpEffectPrefab = null;
		[SerializeField] GameObject _gachaRewardIconPrefab = null;
		[SerializeField] GameObject _listItemPrefab = null;
		[SerializeField] GameObject _katagamiPrefab = null;
		[SerializeField] GameObject _katagamiGoldPrefab = null;
		[SerializeField] GameObject _katagamiRawinbowPrefab = null;

		/// <summary>
		/// Stopper sequence effects: effect 2 plays alone first, then effects 1 and 3 play together
		/// during the white fade.
		/// </summary>
		[SerializeField] GameObject _gachaStopperEffect1 = null;
		[SerializeField] GameObject _gachaStopperEffect2 = null;
		[SerializeField] GameObject _gachaStopperEffect3 = null;
		/// <summary>
		/// Overlays faded through their alpha. ClearEffect skips these two when it empties
		/// _effectParentGO, so they are reused across every reward.
		/// </summary>
		[SerializeField] CanvasGroup _modal = null;
		[SerializeField] CanvasGroup _white = null;
		[SerializeField] GameObject _particle1 = null;
		[SerializeField] GameObject _particle2 = null;
		[SerializeField] GameObject _particle3 = null;
		[SerializeField] Image _blackImage = null;
		[SerializeField] GridLayoutGroup _rewardsGridLayoutGroup = null;

		[SerializeField] GameObject _gachaMovieAvm = null;

		[SerializeField] Jalriren.Sound.SEContainer _gacha_light1 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_light2 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_change1 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_change2 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_paper1 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_start = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_tame1 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_tame2 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_tame3 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_rare1 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_rare2 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_rare3 = null;
		[SerializeField] Jalriren.Sound.SEContainer _gacha_final = null;

		/// <summary>
		/// The result being shown. Its playMovieRewardList drives the chips and reveals, while
		/// rewardList drives the lists and the stories.
		/// </summary>
		private GachaResultVO _resultVO;
		private Action _callback;

		/// <summary>
		/// One chip per playMovieRewardList entry, added in list order, so RewardMotions can pair
		/// index i here with index i there.
		/// </summary>
		private List<GameObject> _katagamiGOs = new List<GameObject>();

		/// <summary>
		/// _storyLoadId is a generation counter: every run of GetUnitStoryVOs takes a new id, and
		/// load callbacks carrying an older id are ignored. _storyLoadDone lets SkipAll know
		/// whether loading must be restarted.
		/// </summary>
		private List<StoryVO> _storyVOs = new List<StoryVO>();
		private bool _storyLoadDone = false;
		private int _storyLoadId = 0;

		/// <summary>
		/// Position passed to SeekTo when the video ends and when a phase is skipped. It uses the
		/// same units as GetSeekPosition, which development builds print to the Time text.
		/// </summary>
		public int loop_head = 7000;

		/// <summary>
		/// Stays null until the asset bundle load started by SetStory calls back. It is then handed
		/// to the story player.
		/// </summary>
		private Dictionary<string, GameObject> _assetBundleNameToGameObject;
		private GoTweenConfig _fadeInConfig;
		private GoTweenConfig _fadeOutConfig;

		/// <summary>
		/// Tweens that skipping must cut short. ForceKatagamiFinish jumps them to their end, and
		/// SkipAll destroys them all and empties the list.
		/// </summary>
		private List<AbstractGoTween> _tweens = new List<AbstractGoTween>();

		/// <summary>
		/// One-shot flags, so that Update creates the chips and starts the reward motions only once
		/// each. ForceKatagamiFinish and SkipAll set them so Update cannot start those phases
		/// again.
		/// </summary>
		private bool _katagami = false;
		private bool _isMotion = false;

		/// <summary>
		/// Seconds since Initialize, compared against the two thresholds. The motion start becomes
		/// 10 when SetMovie finds a rarity above 1.
		/// </summary>
		private float _time = 0;
		private float _katagami_pop_time = 5.0f;
		private float _motion_start_time = 8.0f;

		private STATE _state;

		/// <summary>
		/// Set by taps, by the skip button, and by ParticleSet when its own animation ends. Reset
		/// to false before each reward and before the stopper sequence.
		/// </summary>
		private bool _skip_motion = false;
		private bool _skipCutIn = false;

		private MediaPlayerCtrl _mediaPlayerCtrl;
		/// <summary>
		/// Lazy accessor that caches the sibling component on first use. canvasGroup below works
		/// the same way.
		/// </summary>
		MediaPlayerCtrl mediaPlayerCtrl
		{
			get
			{
				if(_mediaPlayerCtrl == null)
				{
					_mediaPlayerCtrl = GetComponent<MediaPlayerCtrl>();
				}
				return _mediaPlayerCtrl;
			}
		}

		private CanvasGroup _canvasGroup;
		CanvasGroup canvasGroup
		{
			get
			{
				if(_canvasGroup == null)
				{
					_canvasGroup = GetComponent<CanvasGroup>();
				}
				return _canvasGroup;
			}
		}


		//=============================
		//Unity method
		//=============================
		public void Update()
		{
			if(App.Instance.IsDevelopmentBuild)
			{
				// Development builds only: the Time text shows the current video seek position
				// every frame.
				this.FindDeep("Time", false).GetComponent<Text>().text = mediaPlayerCtrl.GetSeekPosition().ToString();
			}
			if (_time >= _katagami_pop_time && !_katagami)
			{
				CreateKatagamiChips();
				_katagami = true;
			}
			// ForceKatagamiFinish sets _time to _motion_start_time, so this branch fires on the
			// very next frame after a tap.
			if (_time >= _motion_start_time && !_isMotion)
			{
				_isMotion = true;
				StartCoroutine(RewardMotions());
			}
			_time += Time.deltaTime;
		}

		//=============================
		//Public method
		//=============================
		public void Initialize(GachaResultVO vo , Action callback)
		{
			if(!App.Instance.IsDevelopmentBuild)
			{
				this.FindDeep("Time", false).SetActive(false);
			}
			_resultVO = vo;
			_callback = callback;
			_time = 0;
			_state = STATE.MOVIE;
			// When the video reaches its end it is played again from loop_head, so the tail keeps
			// looping until the object is destroyed.
			mediaPlayerCtrl.OnEnd = () => {
				mediaPlayerCtrl.Play();
				mediaPlayerCtrl.SeekTo(loop_head);
			};
			_fadeInConfig = new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 1));
			_fadeOutConfig = new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 0));
			SetMovie();
			StartCoroutine(GetUnitStoryVOs());
		}

		//=============================
		//Private method
		//=============================

		/// <summary>
		/// 1枚目のヨーヨーの前に１度だけ呼ばれるムービーの読み込み、再生
		/// </summary>
		private void SetMovie()
		{
			int rarity = 1;
			foreach (GachaResultRewardVO vo in _resultVO.playMovieRewardList)
			{
				int r = 0;
				if(vo.itemVO != null)
				{
					// Katagami items take the rarity of the character they stand for, and a key
					// ring ticket counts as 3; other items count as 0 and never raise the rarity.
					if(vo.itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI)
					{
						r = App.core.shikihimeMasters[vo.itemVO.master.kind_code].first_rarity;
					}
					else if(vo.itemVO.master.is_key_ring_ticket)
					{
						r = 3;
					}
				}
				else if(vo.keyRingVO != null)
				{
					r = vo.keyRingVO.master.rarity;
				}
				else if(vo.unitVO != null)
				{
					r = vo.unitVO.shikihime_master.first_rarity;
				}
				if(rarity < r)
				{
					rarity = r;
				}
			}
			if(rarity > 1)
			{
				_motion_start_time = 10.0f;
			}
			string ownPath = "GachaMovie";
			Jalriren.Sound.SEContainer playSE;
			if(rarity >= 3)
			{
				ownPath += "SR";
				playSE = _gacha_tame3;
			}
			else if(rarity >= 2)
			{
				ownPath += "R";
				playSE = _gacha_tame2;
			}
			else
			{
				ownPath += "N";
				playSE = _gacha_tame1;
			}
			ownPath += ".mp4";
			mediaPlayerCtrl.Load(ownPath);
			// Nothing is revealed until the video shows its first frame: then the black cover
			// fades to clear in 0.1 seconds and the sounds start.
			mediaPlayerCtrl.OnVideoFirstFrameReady = () => {
				_blackImage.colorTo(0.1f, Color.clear);
				StartCoroutine(PlayStartAndTameSE(playSE));
			};
		}

		/// <summary>
		/// Plays the start sound, then the charge sound 3.5 seconds later. SkipAll's
		/// StopAllCoroutines cancels the second sound if it comes first.
		/// </summary>
		private IEnumerator PlayStartAndTameSE(Jalriren.Sound.SEContainer tameSE)
		{
			_gacha_start.PlaySE();
			yield return new WaitForSeconds(3.5f);
			tameSE.PlaySE();
		} 

		/// <summary>
		/// 形状格納者のChipを作るだけ。
		/// 少しなめらかに現れるように作られてもいる。
		/// </summary>
		private void CreateKatagamiChips()
		{
			bool containRainbow = false;
			bool contaiGold = false;
			for (int i = 0; i < _resultVO.playMovieRewardList.Count; i++)
			{
				GachaResultRewardVO vo = _resultVO.playMovieRewardList[i];

				GameObject katagami;
				if (vo.rarity >= 3)
				{
					katagami = Instantiate(_katagamiRawinbowPrefab, _katagamiParentGO.transform, false);
					containRainbow = true;
				}
				else if (vo.rarity >= 2)
				{
					katagami = Instantiate(_katagamiGoldPrefab, _katagamiParentGO.transform, false);
					contaiGold = true;
				}
				else
				{
					katagami = Instantiate(_katagamiPrefab, _katagamiParentGO.transform, false);
				}
				_katagamiGOs.Add(katagami);
				katagami.SetActive(true);
				// The HarmonicMove on the "base" child makes the chip sway. RewardMotion destroys
				// it before moving the chip.
				katagami.FindDeep("base", true).AddComponent<HarmonicMove>().SetFrequency(0.5f);

				katagami.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
				// Spreads the chips evenly on an ellipse that is 330 wide by 220 high. With 4
				// chips: i=0 goes to (0,220), i=1 to (330,0), i=2 to (0,-220) and i=3 to (-330,0).
				// With an empty list the loop never runs, so there is no division by zero.
				float angle = i * Mathf.PI * 2.0f / _resultVO.playMovieRewardList.Count;
				Vector2 pos = new Vector2(Mathf.Sin(angle) * 1.5f, Mathf.Cos(angle)) * 220.0f;
				// Over 0.5 seconds the chip grows from half size to full size while moving to pos.
				// The tween is kept in _tweens so a tap can finish it.
				GoTweenConfig config = new GoTweenConfig()
					.addTweenProperty(new PositionTweenProperty(pos, true, true))
					.addTweenProperty(new ScaleTweenProperty(new Vector3(1, 1, 1)))
					.setEaseType(GoEaseType.QuintOut);
				_tweens.Add(Go.to(katagami.transform, 0.5f, config));
			}
			StartCoroutine(PlayKatagamiChangeSE(contaiGold, containRainbow));
			_state = STATE.KATAGAMI;
		}

		/// <summary>
		/// Delayed 3.15 seconds. The gold and rainbow sounds are checked separately, so both can
		/// play.
		/// </summary>
		private IEnumerator PlayKatagamiChangeSE(bool contaiGold, bool containRainbow)
		{
			yield return new WaitForSeconds(3.15f);
			if(contaiGold)
			{
				_gacha_change1.PlaySE();
			}
			if(containRainbow)
			{
				_gacha_change2.PlaySE();
			}
		}

		/// <summary>
		/// 型紙の演出を強制的に終わらせ、ムービーをループ位置へ飛ばす
		/// </summary>
		private void ForceKatagamiFinish()
		{
			//最初に形が出てきてる途中ならそれをせずに作ってしまう。
			if (!_katagami)
			{
				for (int i = 0; i < _resultVO.playMovieRewardList.Count; i++)
				{
					GachaResultRewardVO vo = _resultVO.playMovieRewardList[i];

					GameObject katagami;
					if (vo.rarity >= 3)
					{
						katagami = Instantiate(_katagamiRawinbowPrefab, _katagamiParentGO.transform, false);
					}
					else if (vo.rarity >= 2)
					{
						katagami = Instantiate(_katagamiGoldPrefab, _katagamiParentGO.transform, false);
					}
					else
					{
						katagami = Instantiate(_katagamiPrefab, _katagamiParentGO.transform, false);
					}
					_katagamiGOs.Add(katagami);
					katagami.SetActive(true);
					katagami.FindDeep("base", true).AddComponent<HarmonicMove>().SetFrequency(0.5f);

					float angle = i * Mathf.PI * 2.0f / _resultVO.playMovieRewardList.Count;
					Vector2 pos = new Vector2(Mathf.Sin(angle) * 1.5f, Mathf.Cos(angle)) * 220.0f;
					katagami.transform.localPosition = pos;

					Animator animator = katagami.FindDeep("base", true).GetComponent<Animator>();
					AnimatorStateInfo animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
					animator.PlayInFixedTime(animatorStateInfo.shortNameHash, 0, animatorStateInfo.length);
				}
				_katagami = true;
			}
			else
			{
				//終わらせる前にすでに置かれてるヨーヨーとその中にいる子たちが動いているのでそれも終わらせる
				_tweens.ForEach(a =>
				{
					a.goTo(1);
					a.destroy();
				});
				foreach(Transform t in _katagamiParentGO.transform)
				{
					Animator animator = t.FindDeep("base", true).GetComponent<Animator>();
					AnimatorStateInfo animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
					animator.PlayInFixedTime(animatorStateInfo.shortNameHash, 0, animatorStateInfo.length);
				}
			}
			mediaPlayerCtrl.SeekTo(loop_head);
			_time = _motion_start_time;
			_state = STATE.KATAGAMI;
		}

		/// <summary>
		/// 紹介動画のため
		/// </summary>
		/// <returns>The unit story V os.</returns>
		private IEnumerator GetUnitStoryVOs()
		{
			int loadId = ++_storyLoadId;
			_storyVOs.Clear();
			foreach (UnitVO vo in _resultVO.rewardList.Where(a => a.unitVO != null).Select(a => a.unitVO))
			{
				bool isLoad = false;
				App.proxy.storyProxy.StoryScenes(vo.shikihime_master.first_story_code, (StoryVO story) => {
					// A callback from an older run neither adds its story nor releases that run's
					// wait.
					if (loadId != _storyLoadId) return;
					_storyVOs.Add(story);
					isLoad = true;
				});
				yield return new WaitUntil(() => isLoad);
			}

			//ストッパーがあるならヨーヨーに入れる必要はないがストーリーは再生したいので入れる
			if (_resultVO.gachaStopperReward != null && _resultVO.gachaStopperReward.unitVO != null)
			{
				bool isLoad = false;
				App.proxy.storyProxy.StoryScenes(_resultVO.gachaStopperReward.unitVO.shikihime_master.first_story_code, (StoryVO story) => {
					if (loadId != _storyLoadId) return;
					_storyVOs.Add(story);
					isLoad = true;
				});
				yield return new WaitUntil(() => isLoad);
			}

			_storyLoadDone = true;
			SetStory(_storyVOs);
		}

		/// <summary>
		/// ヨーヨーの個数分ループする
		/// </summary>
		/// <returns>The motions.</returns>
		private IEnumerator RewardMotions()
		{
			_state = STATE.MOTION;

			for (int i = 0; i < _katagamiGOs.Count; i++)
			{
				_skip_motion = false;
				_skipCutIn = false;
				yield return RewardMotion(_katagamiGOs[i], _resultVO.playMovieRewardList[i]);
			}
			SetList();
		}

		/// <summary>
		/// 通常品をフォーカスする演出、懸賞品をフォーカスする演出それぞれいずれかのコルーチン
		/// </summary>
		/// <returns>The motion.</returns>
		/// <param name="katagami">ヨーヨーのクローンで本体となるもの</param>
		/// <param name="rewardVO">報酬の内容</param>
		private IEnumerator RewardMotion(GameObject katagami, GachaResultRewardVO rewardVO)
		{
			int step = 0;
			GoTweenConfig katagamiConfig = new GoTweenConfig()
				.addTweenProperty(new PositionTweenProperty(Vector2.zero, false, true))
				.setEaseType(GoEaseType.BackInOut);
			Destroy(katagami.FindDeep("base", true).GetComponent<HarmonicMove>());
			GoTweenChain motionTweenChain = new GoTweenChain()
				.append(new GoTween(katagami.transform, 1.0f, katagamiConfig))
				.append(new GoTween(_modal, 0.5f, _fadeInConfig, (tween) =>
				{
					step = 1;
				}));
			motionTweenChain.setOnInitHandler((t) =>
			{
				_gacha_paper1.PlaySE();
			});
			_tweens.Add(motionTweenChain);
			motionTweenChain.play();

			yield return new WaitWhile(() => step < 1 && !_skip_motion);
			motionTweenChain.destroy();

			yield return ParticleSet(rewardVO.rarity, () =>
			{
				Destroy(katagami);
				_modal.alpha = 0;
				PlayRewardAction(rewardVO, () =>
				{
					step = 2;
				});
			});

			yield return new WaitWhile(() => step < 2);
		}


		/// <summary>
		/// When not skipped, it plays the light effects and a chain that ends by fading in _white.
		/// The chain's completion sets _skip_motion, the same flag a tap sets, so a natural finish
		/// and a skip both pass the WaitUntil. Timing: rarity 3 or more takes 0.5 + 0.5 + 0.8 + 0.7
		/// = 2.5 seconds, otherwise 2.0 seconds. If _skip_motion is already set on entry, nothing
		/// is spawned and the callback runs at once.
		/// </summary>
		private IEnumerator ParticleSet(int rarity, Action callback)
		{
			GameObject particle1 = null;
			GameObject particle2 = null;
			GameObject particle3 = null;
			GoTweenChain chain = new GoTweenChain();
			//ムービーを飛ばした場合にエフェクトが流れているtweenアニメーションが消えず残ってしまうため
			_tweens.Add(chain);
			if (!_skip_motion)
			{
				_gacha_light1.PlaySE();
				particle1 = Instantiate(_particle1, _effectParentGO.transform, false);
				if (rarity >= 3)
				{
					_gacha_light2.PlaySE();
					particle2 = Instantiate(_particle2, _effectParentGO.transform, false);

					// The rare streak starts at anchored x = -800 and is tweened by (1600, 0) over
					// 0.5 seconds, ahead of the other delays in the chain.
					particle2.GetRectTransform().anchoredPosition = new Vector2(-800, 0);
					chain.append(new GoTween(particle2.transform, 0.5f, new GoTweenConfig().addTweenProperty(new AnchoredPositionTweenProperty(new Vector3(1600, 0, 0), true))));
				}
				GoTweenChain whiteFadechain = new GoTweenChain()
					.appendDelay(0.8f)
					.append(new GoTween(_white, 0.7f, _fadeInConfig));
				whiteFadechain.setOnInitHandler((t) =>
				{
					particle3 = Instantiate(_particle3, _effectParentGO.transform, false);
				});
				whiteFadechain.setOnCompleteHandler((t) =>
				{
					_skip_motion = true;
				});
				chain.appendDelay(0.5f).append(whiteFadechain);
				chain.play();
			}
			yield return new WaitUntil(() => _skip_motion);

			// Whichever way the wait ended, the screen snaps to white and fades out over 0.5
			// seconds behind the reward that the callback brings up.
			_white.alpha = 1;
			_tweens.Add(Go.to(_white, 0.5f, _fadeOutConfig));
			chain.destroy();

			Destroy(particle1);
			Destroy(particle2);
			Destroy(particle3);
			callback();
		}

		/// <summary>
		/// 報酬の種類に応じた演出を再生する。
		/// </summary>
		/// <param name="rewardVO">報酬の内容</param>
		/// <param name="callback">Callback.</param>
		private void PlayRewardAction(GachaResultRewardVO rewardVO, Action callback)
		{
			if (rewardVO.avatarVO != null)
			{
				Action action;//商品が衣装ならば
				//初めて手に入ったときはカットイン、そうでないときはレベルアップ演出
				if (rewardVO.avatarVO.level == 1)
				{
					action = () =>
					{
						_gacha_rare3.PlaySE();
						StartCoroutine(AvatarCutIn(rewardVO.avatarVO, () =>
						{
							SecondAvatarCheck(rewardVO,callback);
						}));
					};
				}
				else
				{
					action = () =>
					{
						_gacha_rare3.PlaySE();
						GachaAvatarLevelUpEffect script = Instantiate(_gachaAvatarLevelUpEffectPrefab, _iconParentGO.transform, false).GetComponent<GachaAvatarLevelUpEffect>();
						script.Initialize(rewardVO.avatarVO.master, () =>
						{
							SecondAvatarCheck(rewardVO,callback);
						});
					};
				}

				if (rewardVO.itemVO != null)
				{
					GachaRewardIcon script = Instantiate(_gachaRewardIconPrefab, _iconParentGO.transform, false).GetComponent<GachaRewardIcon>();
					script.InitializeItemReward(rewardVO.itemVO, action);
				}
				else if (rewardVO.unitVO != null)
				{
					StartCoroutine(CutIn(rewardVO.unitVO, action));
				}
			}
			else if (rewardVO.avatarCode != 0)
			{
				Action action = () =>
				{
					_gacha_rare3.PlaySE();
					GachaAvatarLevelUpEffect script = Instantiate(_gachaAvatarLevelUpEffectPrefab, _iconParentGO.transform, false).GetComponent<GachaAvatarLevelUpEffect>();
					// The true here matches the isPointChange argument that SecondAvatarCheck
					// passes. A reward with only a costume code is shown through the point-change
					// path.
					script.Initialize(MasterVO.Instance.AvatarMasterDic[rewardVO.avatarCode], () =>
					{
						SecondAvatarCheck(rewardVO, callback);
					}, true);
				};
				if (rewardVO.itemVO != null)
				{
					GachaRewardIcon script = Instantiate(_gachaRewardIconPrefab, _iconParentGO.transform, false).GetComponent<GachaRewardIcon>();
					script.InitializeItemReward(rewardVO.itemVO, action);
				}
				else if (rewardVO.unitVO != null)
				{
					StartCoroutine(CutIn(rewardVO.unitVO, action));
				}
			}
			else if (rewardVO.itemVO != null)
			{
				if (rewardVO.itemVO.master.is_key_ring_ticket)
				{
					GachaKeyRingTicketEffect script = Instantiate(_gachaKeyRingTicketEffectPrefab, _iconParentGO.transform, false).GetComponent<GachaKeyRingTicketEffect>();
					script.Initialize(rewardVO.itemVO, callback);
				}
				else
				{
					GachaRewardIcon script = Instantiate(_gachaRewardIconPrefab, _iconParentGO.transform, false).GetComponent<GachaRewardIcon>();
					script.InitializeItemReward(rewardVO.itemVO, callback);
				}
			}
			else if (rewardVO.keyRingVO != null)
			{
				GachaRewardIcon script = Instantiate(_gachaRewardIconPrefab, _iconParentGO.transform, false).GetComponent<GachaRewardIcon>();
				script.InitializeKeyRingReward(rewardVO.keyRingVO, callback);
			}
			else if (rewardVO.unitVO != null)
			{
				StartCoroutine(CutIn(rewardVO.unitVO, callback));
			}

			// Plays as soon as the presentation starts, whatever the branch. A rarity of 1 or 2
			// gets its own sound, and any other value, 0 included, gets _gacha_rare3.
			if (rewardVO.rarity == 1)
			{
				_gacha_rare1.PlaySE();
			}
			else if (rewardVO.rarity == 2)
			{
				_gacha_rare2.PlaySE();
			}
			else
			{
				_gacha_rare3.PlaySE();
			}
		}

		/// <summary>
		/// カットイン
		/// レアリティとストッパーかどうかでプレハブを切り替える
		/// </summary>
		/// <returns>The in.</returns>
		/// <param name="unitVO">Unit V.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="isStopper">If set to <c>true</c> is stopper.</param>
		private IEnumerator CutIn(UnitVO unitVO, Action callback, bool isStopper = false)
		{
			if (unitVO == null || _skipCutIn)
			{
				callback();
				yield break;
			}
			GameObject cutInPrefab;
			if (isStopper)
			{
				cutInPrefab = _cutInStopperPrefab;
			}
			else if (unitVO.rarity > 2)
			{
				cutInPrefab = _cutInRarePrefab;
			}
			else
			{
				cutInPrefab = _cutInNormalPrefab;
			}
			GachaCutIn script = Instantiate(cutInPrefab, _cutInParentGO.transform, false).GetComponent<GachaCutIn>();
			script.Initialize(unitVO, isStopper);
			yield return script.Move();
			callback();
		}

		/// <summary>
		/// Same pattern as CutIn with a single costume prefab. isStopper is only passed on to the
		/// cut-in script.
		/// </summary>
		private IEnumerator AvatarCutIn(AvatarVO avatarVO, Action callback, bool isStopper = false)
		{
			if (avatarVO == null || _skipCutIn)
			{
				callback();
				yield break;
			}

			GachaAvatarCutIn script = Instantiate(_cutInAvatarPrefab, _cutInParentGO.transform, false).GetComponent<GachaAvatarCutIn>();
			script.Initialize(avatarVO, isStopper);
			yield return script.Move();
			callback();
		}

		/// <summary>
		/// 特に変わり映えなしで今回の結果をスクロールビューで全公開。
		/// </summary>
		public void SetList()
		{
			_state = STATE.LIST;
			_listGO.SetActive(true);
			Transform contents = _listGO.FindDeep("Content", false).transform;
			foreach (GachaResultRewardVO vo in _resultVO.rewardList)
			{
				GachaResultListItem script = Instantiate(_listItemPrefab, contents, false).GetComponent<GachaResultListItem>();
				script.getAvatarGO = vo.avatarCode != 0;
				if (vo.unitVO != null)
				{
					script.InitializeUnitIcon(vo.unitVO, vo.rarity, true);
				}
				else if (vo.itemVO != null)
				{
					script.InitializeItemIcon(vo.itemVO.master, vo.rarity, false, vo.itemVO.num);
				}
				else if (vo.keyRingVO != null)
				{
					script.InitializeKeyrRingIcon(vo.keyRingVO, vo.rarity);
				}
			}
		}

		/// <summary>
		/// Replaces the list contents with costume rows. The count adds costume-code rewards and
		/// second-costume rewards to size the grid: 11 or 12 gives 6 columns, 13 or more gives 7
		/// columns and a 1080 by 560 window, and 10 or fewer keep the prefab layout.
		/// </summary>
		public void SetAvatarList()
		{
			_state = STATE.AVATARLIST;
			Transform contents = _listGO.FindDeep("Content", false).transform;
			foreach (Transform child in contents)
			{
				Destroy(child.gameObject);
			}
			int GachaResultRewardVOCount = _resultVO.rewardList.Count(a => a.avatarCode != 0) + _resultVO.rewardList.Count(a => a.got_second_avatar);
			if(GachaResultRewardVOCount > 12)
			{
				_rewardsGridLayoutGroup.constraintCount = 7;
				_listGO.FindDeep("Window", false).GetRectTransform().sizeDelta = new Vector3(1080f, 560f, 1f);
			}
			else if(GachaResultRewardVOCount > 10)
			{
				_rewardsGridLayoutGroup.constraintCount = 6;
			}
			var t = _listGO.FindDeep("Name", false).FindDeep("Text", false).GetComponent<Text>();
			// Header text switches to the costume-list title.
			t.text = "衣装一覧";
			foreach (GachaResultRewardVO vo in _resultVO.rewardList)
			{
				if (vo.avatarVO != null)
				{
					GachaResultListItem script = Instantiate(_listItemPrefab, contents, false).GetComponent<GachaResultListItem>();
					// The last argument marks the costume as new when its level is 1. A second
					// costume is never marked.
					script.InitializeAvatarIcon(vo.avatarVO, vo.rarity, vo.avatarVO.level == 1);

					if (vo.got_second_avatar)
					{
						if (vo.secondAvatarVO != null)
						{
							GachaResultListItem secondScript = Instantiate(_listItemPrefab, contents, false).GetComponent<GachaResultListItem>();
							secondScript.InitializeAvatarIcon(vo.secondAvatarVO, vo.rarity, false);
						}
						else
						{
							GachaResultListItem secondScript = Instantiate(_listItemPrefab, contents, false).GetComponent<GachaResultListItem>();
							// A second costume with no costume data is shown as points: the avatar
							// soul item with the costume's point value as its count.
							int point = MasterVO.Instance.AvatarMasterDic[vo.avatarCode].point;
							secondScript.InitializeItemIcon(MasterVO.Instance.ItemMasterVOs.Find(a => a.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL), 1, false, point);
						}
					}
				}
				else if (vo.avatarCode != 0)
				{
					GachaResultListItem script = Instantiate(_listItemPrefab, contents, false).GetComponent<GachaResultListItem>();
					int point = MasterVO.Instance.AvatarMasterDic[vo.avatarCode].point;
					script.InitializeItemIcon(MasterVO.Instance.ItemMasterVOs.Find(a => a.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL), 1, false, point);

					if (vo.got_second_avatar)
					{
						GachaResultListItem secondScript = Instantiate(_listItemPrefab, contents, false).GetComponent<GachaResultListItem>();
						secondScript.InitializeItemIcon(MasterVO.Instance.ItemMasterVOs.Find(a => a.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL), 1, false, point);
					}
				}
			}

			// A stopper reward with a costume rebuilds the sub window with the same rows as above.
			// Otherwise the sub window is hidden.
			if (_resultVO.gachaStopperReward != null && _resultVO.gachaStopperReward.avatarCode != 0)
			{
				foreach (Transform child in _subWindowGO.transform)
				{
					Destroy(child.gameObject);
				}
				GachaResultListItem script = Instantiate(_listItemPrefab, _subWindowGO.transform, false).GetComponent<GachaResultListItem>();

				if (_resultVO.gachaStopperReward.avatarVO != null)
				{
					script.InitializeAvatarIcon(_resultVO.gachaStopperReward.avatarVO, _resultVO.gachaStopperReward.rarity, _resultVO.gachaStopperReward.avatarVO.level == 1);

					if (_resultVO.gachaStopperReward.got_second_avatar)
					{
						if (_resultVO.gachaStopperReward.secondAvatarVO != null)
						{
							GachaResultListItem secondScript = Instantiate(_listItemPrefab, _subWindowGO.transform, false).GetComponent<GachaResultListItem>();
							secondScript.InitializeAvatarIcon(_resultVO.gachaStopperReward.secondAvatarVO, _resultVO.gachaStopperReward.rarity, false);
						}
						else
						{
							GachaResultListItem secondScript = Instantiate(_listItemPrefab, _subWindowGO.transform, false).GetComponent<GachaResultListItem>();
							int point = MasterVO.Instance.AvatarMasterDic[_resultVO.gachaStopperReward.avatarCode].point;
							secondScript.InitializeItemIcon(MasterVO.Instance.ItemMasterVOs.Find(a => a.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL), 1, false, point);
						}
					}
				}
				else if (_resultVO.gachaStopperReward.avatarCode != 0)
				{
					int point = MasterVO.Instance.AvatarMasterDic[_resultVO.gachaStopperReward.avatarCode].point;
					script.InitializeItemIcon(MasterVO.Instance.ItemMasterVOs.Find(a => a.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL), 1, false, point);

					if (_resultVO.gachaStopperReward.got_second_avatar)
					{
						GachaResultListItem secondScript = Instantiate(_listItemPrefab, _subWindowGO.transform, false).GetComponent<GachaResultListItem>();
						secondScript.InitializeItemIcon(MasterVO.Instance.ItemMasterVOs.Find(a => a.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL), 1, false, point);
					}
				}
			}
			else
			{
				_subWindowGO.SetActive(false);
			}

		}

		/// <summary>
		/// Marks both timer phases as done so that Update starts neither. Tweens are destroyed
		/// before StopAllCoroutines and before the parents are emptied, so nothing still running
		/// can respawn objects. Then the video jumps to the loop, the list is built and the
		/// overlays are reset to transparent.
		/// </summary>
		private void SkipAll()
		{
			_katagami = true;
			_isMotion = true;
			_tweens.ForEach(a =>
			{
				a.destroy();
			});
			_tweens.Clear();
			// Every running coroutine stops here; unfinished story loading starts again from the
			// beginning so the stories and asset bundles are still loaded.
			StopAllCoroutines();
			if (!_storyLoadDone)
			{
				StartCoroutine(GetUnitStoryVOs());
			}

			ClearKatagami();
			ClearRewardIcons();
			ClearCutIn();
			ClearEffect();

			mediaPlayerCtrl.SeekTo(loop_head);
			SetList();
			_white.alpha = 0;
			_modal.alpha = 0;
			SoundManager.Instance.StopSE();
		}

		/// <summary>
		/// Destroys the chip objects. Unity's Destroy takes effect at the end of the frame.
		/// </summary>
		private void ClearKatagami()
		{
			foreach (Transform child in _katagamiParentGO.transform)
			{
				Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// A child can carry any of the three presentation scripts. Each one present gets its own
		/// Dispose instead of a plain Destroy.
		/// </summary>
		private void ClearRewardIcons()
		{
			foreach (Transform child in _iconParentGO.transform)
			{
				GachaRewardIcon script = child.GetComponent<GachaRewardIcon>();
				if (script != null)
				{
					script.Dispose();
				}
				GachaKeyRingTicketEffect keyRingScript = child.GetComponent<GachaKeyRingTicketEffect>();
				if (keyRingScript != null)
				{
					keyRingScript.Dispose();
				}
				GachaAvatarLevelUpEffect avatarScript = child.GetComponent<GachaAvatarLevelUpEffect>();
				if (avatarScript != null)
				{
					avatarScript.Dispose();
				}
			}
		}

		private void ClearCutIn()
		{
			foreach (Transform child in _cutInParentGO.transform)
			{
				if (child.GetComponent<GachaCutIn>() != null)
				{
					child.GetComponent<GachaCutIn>().Dispose();
				}
				if (child.GetComponent<GachaAvatarCutIn>() != null)
				{
					child.GetComponent<GachaAvatarCutIn>().Dispose();
				}
			}
		}

		/// <summary>
		/// Destroys spawned particles but keeps _modal and _white, since later phases fade them
		/// again.
		/// </summary>
		private void ClearEffect()
		{
			foreach (Transform child in _effectParentGO.transform)
			{
				if (child.gameObject == _modal.gameObject || child.gameObject == _white.gameObject)
				{
					continue;
				}
				Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// Order of checks: a stopper reward whose sub window is not shown yet runs the stopper
		/// sequence; then, still in LIST, any costume reward opens the costume list; then, if no
		/// story has loaded, the view closes; otherwise the stories play. Example with a stopper,
		/// one costume and one unit story: the first tap runs the stopper, the second opens the
		/// costume list, and the third starts the story, whose player closes the view through
		/// AnimationClose.
		/// </summary>
		private void OnClickList()
		{
			if (_state == STATE.LIST && _resultVO.gachaStopperReward != null && !_subWindowGO.activeSelf)
			{
				_skip_motion = false;
				_skipCutIn = false;
				// OpenGachaStopperList later returns to LIST with the sub window visible, so the
				// next tap moves past this branch.
				StartCoroutine(GachaStopperEffect());
			}
			else if (_state == STATE.LIST && (_resultVO.rewardList.Find(a => a.avatarCode != 0) != null || 
				_resultVO.gachaStopperReward != null && _resultVO.gachaStopperReward.avatarCode != 0))
			{
				SetAvatarList();
			}
			else if (_storyVOs.Count == 0)
			{
				AnimationClose();
			}
			else
			{
				_state = STATE.STORY;
				_listGO.SetActive(false);
				_storyGO.SetActive(true);
				_storyGO.GetComponent<GachaStoryPlayer>().Initialize(_storyVOs, _assetBundleNameToGameObject, AnimationClose);
			}
		}

		/// <summary>
		/// 画面をタッチ
		/// </summary>
		public void OnClickMovie()
		{
			switch (_state)
			{
				case STATE.MOVIE:
					SoundManager.Instance.StopSE();
					ForceKatagamiFinish();
					break;
				case STATE.KATAGAMI:
					SoundManager.Instance.StopSE();
					ForceKatagamiFinish();
					break;
				case STATE.MOTION:
					if(!_skip_motion)
					{
						SoundManager.Instance.StopSE();
					}
					_skip_motion = true;
					break;
				case STATE.LIST:
				case STATE.AVATARLIST:
					OnClickList();
					break;
				case STATE.STORY:
					_storyGO.GetComponent<GachaStoryPlayer>().OnPointerClick();
					break;
				case STATE.STOPPER:
					if (_cutInParentGO.transform.childCount == 0 && _iconParentGO.transform.childCount == 0)
					{
						SoundManager.Instance.StopSE();
					}
					_skip_motion = true;
					break;
				case STATE.CLOSING:
					//何もしない。
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// 全スキップボタン
		/// </summary>
		public void OnClickSkipAllButton()
		{
			switch (_state)
			{
				//動画の状態を飛ばす演出をする
				case STATE.MOVIE:
				case STATE.KATAGAMI:
				case STATE.MOTION:
					SkipAll();
					break;
				//次の画面が動画が終わったときの状態で開かれる
				case STATE.LIST:
				case STATE.AVATARLIST:
					OnClickList();
					break;
				//ガチャを閉じる
				case STATE.STORY:
					AnimationClose();
					break;
				case STATE.STOPPER:
					_skip_motion = true;
					_skipCutIn = true;
					if (_cutInParentGO.transform.childCount == 0 && _iconParentGO.transform.childCount == 0)
					{
						SoundManager.Instance.StopSE();
					}
					break;
				case STATE.CLOSING:
					//何もしない。
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// 本動画終わった後
		/// </summary>
		/// <returns>The stopper effect.</returns>
		private IEnumerator GachaStopperEffect()
		{
			_gacha_final.PlaySE();
			_state = STATE.STOPPER;
			int step = 0;
			GoTween tween = new GoTween(_modal, 0.2f, _fadeInConfig, (t) => { step = 1; });
			Go.addTween(tween);
			yield return new WaitWhile(() => step < 1 && !_skip_motion);
			Go.removeTween(tween);
			tween.destroy();

			ParticleSystem effect2 = Instantiate(_gachaStopperEffect2, _effectParentGO.transform, false).GetComponent<ParticleSystem>();
			yield return new WaitUntil(() => effect2.isStopped || _skip_motion);
			Destroy(effect2.gameObject);

			// effect1 refers to the "glitter2" child's ParticleSystem inside the instantiated
			// effect.
			ParticleSystem effect1 = Instantiate(_gachaStopperEffect1, _effectParentGO.transform, false).FindDeep("glitter2", false).GetComponent<ParticleSystem>();
			ParticleSystem effect3 = Instantiate(_gachaStopperEffect3, _effectParentGO.transform, false).GetComponent<ParticleSystem>();

			GoTweenChain chain = new GoTweenChain()
				.append(new GoTween(_white, 1.0f, _fadeInConfig, (t) => { step = 2; }));
			chain.play();
			yield return new WaitWhile(() => step < 2 && !_skip_motion);
			chain.destroy();

			_white.alpha = 1.0f;
			_modal.alpha = 0;
			Go.to(_white, 0.5f, _fadeOutConfig);
			Destroy(effect1.gameObject);
			Destroy(effect3.gameObject);

			UnitVO rewardVO = _resultVO.gachaStopperReward.unitVO;
			// The rarity sound plays only for a unit stopper reward: 1 and 2 get their own sounds,
			// and any other value gets _gacha_rare3.
			if (rewardVO != null)
			{
				if (rewardVO.rarity == 1)
				{
					_gacha_rare1.PlaySE();
				}
				else if (rewardVO.rarity == 2)
				{
					_gacha_rare2.PlaySE();
				}
				else
				{
					_gacha_rare3.PlaySE();
				}
			}

			// Passing true selects the stopper cut-in prefab. The callback repeats
			// PlayRewardAction's costume steps and ends at OpenGachaStopperList. With no costume
			// it opens the list directly, and a null unit skips the cut-in but still calls back.
			yield return CutIn(_resultVO.gachaStopperReward.unitVO, () =>
			{
				if (_resultVO.gachaStopperReward.avatarVO != null)
				{
					if (_resultVO.gachaStopperReward.avatarVO.level == 1)
					{
						_gacha_rare3.PlaySE();
						StartCoroutine(AvatarCutIn(_resultVO.gachaStopperReward.avatarVO, () =>
						{
							SecondAvatarCheck(_resultVO.gachaStopperReward, OpenGachaStopperList);
						}));
					}
					else
					{
						_gacha_rare3.PlaySE();
						GachaAvatarLevelUpEffect script = Instantiate(_gachaAvatarLevelUpEffectPrefab, _iconParentGO.transform, false).GetComponent<GachaAvatarLevelUpEffect>();
						script.Initialize(_resultVO.gachaStopperReward.avatarVO.master, () =>
						{
							SecondAvatarCheck(_resultVO.gachaStopperReward, OpenGachaStopperList);
						});
					}
				}
				else if (_resultVO.gachaStopperReward.avatarCode != 0)
				{
					_gacha_rare3.PlaySE();
					GachaAvatarLevelUpEffect script = Instantiate(_gachaAvatarLevelUpEffectPrefab, _iconParentGO.transform, false).GetComponent<GachaAvatarLevelUpEffect>();
					script.Initialize(MasterVO.Instance.AvatarMasterDic[_resultVO.gachaStopperReward.avatarCode], () =>
					{
						SecondAvatarCheck(_resultVO.gachaStopperReward, OpenGachaStopperList);
					}, true);
				}
				else
				{
					OpenGachaStopperList();
				}
			}, true);
		}

		/// <summary>
		/// Returns to LIST with the sub window shown and adds the stopper reward's row, chosen as
		/// unit, then item, then key ring.
		/// </summary>
		private void OpenGachaStopperList()
		{
			_state = STATE.LIST;
			_subWindowGO.SetActive(true);
			GachaResultListItem script = Instantiate(_listItemPrefab, _subWindowGO.transform, false).GetComponent<GachaResultListItem>();
			GachaResultRewardVO vo = _resultVO.gachaStopperReward;
			script.getAvatarGO = vo.avatarCode != 0;
			if (vo.unitVO != null)
			{
				script.InitializeUnitIcon(_resultVO.gachaStopperReward.unitVO, vo.rarity, true);
			}
			else if (vo.itemVO != null)
			{
				script.InitializeItemIcon(_resultVO.gachaStopperReward.itemVO.master, vo.rarity, false, _resultVO.gachaStopperReward.itemVO.num);
			}
			else if (vo.keyRingVO != null)
			{
				script.InitializeKeyrRingIcon(_resultVO.gachaStopperReward.keyRingVO, vo.rarity);
			}
		}

		/// <summary>
		/// ユニットである報酬が何か一つでもあったらそれを再生するための処理。
		/// </summary>
		/// <param name="storyVOs">再生するストーリー</param>
		public void SetStory(List<StoryVO> storyVOs)
		{
			List<string> ownPathList = new List<string>();
			foreach (StoryVO storyVO in storyVOs)
			{
				ownPathList.AddRange(Jalriren.Core.AssetBundle.FaceScenePathBuilder.Run(storyVO.sceneVOs, false));
			}
			SceneLoader.Instance.LoadAssetBundlesAsync(ownPathList, (faceSceneDictionary) => {
				_assetBundleNameToGameObject = faceSceneDictionary.ToDictionary(keyValue => keyValue.Key, keyValue => keyValue.Value as GameObject);
			});
		}

		/// <summary>
		/// アバターの第二入手か否かでその先を分ける
		/// </summary>
		/// <param name="rewardVO">Reward V.</param>
		/// <param name="callback">Callback.</param>
		private void SecondAvatarCheck(GachaResultRewardVO rewardVO, Action callback)
		{
			if (rewardVO.got_second_avatar)
			{
				_gacha_rare3.PlaySE();
				GachaAvatarLevelUpEffect script = Instantiate(_gachaAvatarLevelUpEffectPrefab, _iconParentGO.transform, false).GetComponent<GachaAvatarLevelUpEffect>();
				bool isPointChange = rewardVO.secondAvatarVO == null;
				script.Initialize(!isPointChange ? rewardVO.secondAvatarVO.master : MasterVO.Instance.AvatarMasterDic[rewardVO.avatarCode], callback, isPointChange);
			}
			else
			{
				callback();
			}
		}

		/// <summary>
		/// The CLOSING guard makes repeated calls, such as the skip button during a story plus the
		/// story player's own callback, run only once. The owner's callback fires before the 0.5
		/// second fade, and the object destroys itself when the fade completes.
		/// </summary>
		public void AnimationClose()
		{
			if (_state == STATE.CLOSING)
			{
				return;
			}
			_state = STATE.CLOSING;
			if(_callback != null)
			{
				 _callback();
			}
			GoTweenConfig config = new GoTweenConfig();
			config.addTweenProperty(new FloatTweenProperty("alpha", 0));
			GoTween fadeTween = Go.to(canvasGroup, 0.5f , config);
			fadeTween.setOnCompleteHandler((tween) =>
			{
				Destroy(gameObject);
			});
		}
	}
}
