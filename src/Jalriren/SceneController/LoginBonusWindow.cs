/*
 * Login bonus window that fills the daily reward boxes, stamps the days already collected,
 * animates a stamp onto the current box and then opens a result window. Close clicks are ignored
 * until that animation ends; a close from the result window then fades out the NPC cut-in and runs
 * the caller's callback. Once the window has opened, a login bonus voice and NPC face are loaded
 * into the cut-in.
 */
using System;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class LoginBonusWindow : WindowBase
	{
		[SerializeField]
		private GameObject[] _bonusListGO;

		[SerializeField]
		private CutInOut _faceSceneCutInOut;

		[SerializeField]
		private Text _serif;

		[SerializeField]
		private Sound.SEContainer _loginBonusSE;

		[SerializeField]
		private GameObject _loginBonusResultWindowPrefab;

		[SerializeField]
		private Transform _stampAnimationArea;

		private const int END_DAY = 7;

		private LoginBonusVO _loginBonusVO;
		private Action _callback;
		private int _getBonusDay = 0;
		private bool _animationEnd;

		/// <summary>
		/// Returning null supplies no action for a click on the modal background.
		/// </summary>
		public override Action onClickModal
		{
			get { return null; }
		}

		public void Initialize(LoginBonusVO loginBonusVO, Action callback = null)
		{
			_callback = callback;
			_loginBonusVO = loginBonusVO;

			// Example: day 3 gives 2, so day 1 is stamped and box index 1 animates; day 1 gives
			// END_DAY, so days 1 to 6 are stamped and index 6 animates.
			_getBonusDay = loginBonusVO.day - 1;
			//7日連続ログインしたら表示は最初の日に戻す
			if (loginBonusVO.day == 1) {
				_getBonusDay = END_DAY;
			}

			// Stops at whichever is shorter, the box array or the master's item list.
			for (int i = 0; i < _bonusListGO.Length && i < loginBonusVO.master.itemList.Count; i++) {

				var day = i + 1;
				SetBonus(_bonusListGO[i], loginBonusVO.master.itemList[i]);
				//前の日達にスタンプ表示
				if (day < _getBonusDay) {
					SetStamp(_bonusListGO[i]);
				}
			}
			StartStampAnimation(_bonusListGO[_getBonusDay - 1]);

			onAfterOpen += () => {
				OnAfterOpen(_getBonusDay);
			};
		}

		private void OnAfterOpen(int getbonusDay)
		{
			VO.VoiceMasterVO.LoadVoiceAndNpcGameObject((int)VO.VoiceMasterVO.MasterCode.LOGIN_BONUS, 0, 0, 1,
				(VoiceMasterVO voice, GameObject npcPrefab) => {
					var npc = Instantiate(npcPrefab);
					npc.transform.SetParent(_faceSceneCutInOut.transform, false);
					// Turning off raycasts on the NPC image keeps it from catching pointer events
					// meant for the window.
					npc.GetComponentInChildren<Image>().raycastTarget = false;
					_faceSceneCutInOut.StartFadeIn(0.4f, new Vector2(-418, -170));
					SoundManager.Instance.PlayVoice(voice.voice_path);
				},
				(string message) => {
					_serif.text = message;
				});
		}

		private void SetBonus(GameObject go, LoginBonusItemMasterVO vo)
		{
			if (go == null || vo == null) {
				return;
			}
			go.FindDeep("Icon", false).GetComponent<Scenes.Shared.ItemIcon>()
				.Initialize(vo.item_master, null);
			go.FindDeep("NumText", false).GetComponent<Text>().text = vo.amount.ToString();
		}

		private void SetStamp(GameObject go)
		{
			if (go == null) {
				return;
			}
			go.FindDeep("Stamp", true).SetActive(true);
		}

		public void OnClickCloseButton()
		{
			if (!_animationEnd) {
				return;
			}

			AnimationClose(_faceSceneCutInOut);
			if (_callback != null) {
				_callback();
			}
		}

		private void StartStampAnimation(GameObject go)
		{
			var stampGO = go.FindDeep("Stamp", true);
			// The stamp moves under the animation area keeping its world position, and goes back
			// to its box in the chain's completion handler.
			stampGO.transform.SetParent(_stampAnimationArea, true);
			var image = stampGO.GetComponent<Image>();
			image.color = new Color(1, 1, 1, 0);
			stampGO.transform.localScale = new Vector3(3, 3, 1);
			// With GoKit's duration-first arguments, the stamp shrinks from 3x to 1x while fading
			// from transparent to white over 1.5 s; the flow starts both at time 0 and plays the
			// sound when they finish.
			var scaleTween = stampGO.transform.scaleTo(1.5f, 1f).setEaseType(GoEaseType.QuintIn);
			var fadeTween = image.colorTo(1.5f, Color.white);

            var shakeTween = stampGO.transform.shake(0.25f, new Vector3(0.5f, 0.5f), GoShakeType.Position);
			var tweenChain = new GoTweenChain();

            var tweenFlow = new GoTweenFlow();
            tweenFlow.insert(0, scaleTween);
            tweenFlow.insert(0, fadeTween);
			tweenFlow.setOnCompleteHandler(t => {
				_loginBonusSE.PlaySE();
			});
			// Order: scale and fade together, then a 0.25 s position shake, then a 1 s pause
			// before completion.
			tweenChain.append(tweenFlow);
			tweenChain.append(shakeTween);
			tweenChain.appendDelay(1f);
			tweenChain.setOnCompleteHandler(t => {
				stampGO.transform.SetParent(go.transform, true);
				t.destroy();
				_animationEnd = true;
				OpenLoginBonusResultWindow();
			});
			tweenChain.play();
			stampGO.SetActive(true);
		}

		private void OpenLoginBonusResultWindow()
		{
			var window = Instantiate(_loginBonusResultWindowPrefab).GetComponent<LoginBonusResultWindow>();
			// The result window shows the same item as the animated box and gets
			// OnClickCloseButton as its callback, which passes the _animationEnd check by then.
			window.Initialize(_loginBonusVO.master.name, _loginBonusVO.master.itemList[_getBonusDay - 1], () => {
				OnClickCloseButton();
			});
			WindowManager.OpenWithModal(window);
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
