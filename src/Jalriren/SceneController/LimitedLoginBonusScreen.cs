/*
 * Shows a paged login-bonus calendar, seven day slots per page, and animates the stamp for the day
 * just earned. Initialize derives the earned day and its page, fills the slots, builds page
 * indicator icons and starts the stamp tween. When that tween ends it sets _animationEnd and opens
 * a result window for the earned item. The page buttons and the close button do nothing until
 * _animationEnd is set. Awake hides main overlay buttons; CloseAndShowOverlays brings the content
 * button back and destroys the page icons.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.Sound;
using System;
using System.Collections.Generic;
using Jalriren.VO;
using Scenes.Shared;

namespace Jalriren.SceneController
{
	public class LimitedLoginBonusScreen : ScreenBase
	{
		[SerializeField] private RawImage _bgImage;

		[SerializeField] private GameObject _pageInfoGO;
		[SerializeField] private GameObject _pageIconsGO;
		[SerializeField] private GameObject[] _bonusListGO;
		[SerializeField] private SEContainer _loginBonusSE;
		[SerializeField] private GameObject _loginBonusResultWindowPrefab;
		[SerializeField] private Button _closeButton;
		[SerializeField] private Transform _stampAnimationArea;
		[SerializeField] private GameObject _pageIconPrefab;
		[SerializeField] private Sprite _buttonUpTexture;
		[SerializeField] private Sprite _buttonDownTexture;

		private LoginBonusVO _loginBonusVO;
		private Action _onClickClose;

		private int _getBonusDay;
		private int _currentPage;
		private int _maxPageNum;
		/// <summary>
		/// Set only by the stamp chain's completion handler; until then paging and closing are
		/// ignored.
		/// </summary>
		private bool _animationEnd;

		private List<Image> _createdIcons;

		private const int WEEK_DAYS = 7;

		#region SetUp
		private void Awake()
		{
			// ComebackBonus中はコンテンツ系のボタンを非表示にする
			SceneLoader.Instance.mainOverlay.HideContentListButtons();
			SceneLoader.Instance.mainOverlay.HideContentButton();
			SceneLoader.Instance.mainOverlay.HideReturnButton();
		}

		public override bool tapModalToClose
		{
			get
			{
				return false;
			}
		}
		#endregion // SetUp

		public void Initialize(LoginBonusVO limitedLoginBonusVO, Action onClickClose, Texture2D bgTexture)
		{
			_loginBonusVO = limitedLoginBonusVO;
			_loginBonusVO.canReceive = false;
			_onClickClose = onClickClose;

			// _getBonusDay ends up one less than the VO's day. The animated slot and the item
			// shown in the result window are both at list index _getBonusDay-1.
			_getBonusDay = _loginBonusVO.day - 1;
			// For example, a _getBonusDay of 9 gives (9-1)/7+1 = page 2, the page of the stamp
			// below; integer division floors the result.
			_currentPage = (_getBonusDay - 1) / WEEK_DAYS + 1;
			_maxPageNum = _loginBonusVO.master.itemList.Count / (WEEK_DAYS + 1) + 1;

			_createdIcons = new List<Image>();

			_bgImage.texture = bgTexture;

			SetData();
			SetPageInfo();

			// Slot within the page for the earned day: with _getBonusDay 9, (9-1)%7 = 1 gives the
			// second slot, list index 8 on page 2.
			int stampDay = (_getBonusDay - 1) % WEEK_DAYS;
			StartStampAnimation(_bonusListGO[stampDay]);
		}

		/// <summary>
		/// Fills the seven slot objects with items start to start+6 of _currentPage, so page 2
		/// covers list indices 7 to 13. A slot is stamped when its index is below _getBonusDay;
		/// with _getBonusDay 9, only the first two slots of page 2 are stamped.
		/// </summary>
		private void SetData()
		{
			int start = WEEK_DAYS * (_currentPage-1 );
			int index = 0;

			for (int i = start; i < start + WEEK_DAYS; i++) 
			{
				SetBonus(_bonusListGO[index], _loginBonusVO.master.itemList[i]);
				// 上記SetBonusが内部でStampを書き換えたりすると、そのままだと消えてしまう
				// StampUp後該当ボタンのPageを変え、再度同じPageに切り替える間はStampがそのまま残るようにすれば避けれる
				bool isSet = i < _getBonusDay;
				SetStamp(_bonusListGO[index], isSet);
				index++;
			}
		}

		private void SetBonus(GameObject go, LoginBonusItemMasterVO vo)
		{
			if (go == null || vo == null)
			{
				return;
			}

			go.FindDeep("DayText").GetComponent<Text>().text = vo.day.ToString() + "日目";
			go.FindDeep("Icon").GetComponent<ItemIcon>().Initialize(vo.item_master, (Action<ItemMasterVO>)null);
			go.FindDeep("NumText").GetComponent<Text>().text = vo.amount.ToString();
		}

		private void SetStamp(GameObject go, bool isSet)
		{
			if(go == null)
			{
				return;
			}

			go.FindDeep ("Stamp").SetActive(isSet);
		}


		private void SetPageInfo()
		{
			// A single page needs no indicator, so the whole page-info object is hidden and no
			// icons are created.
			if(_maxPageNum < 2)
			{
				_pageInfoGO.SetActive(false);
				return;
			}

			CreatePageIcons ();
		}

		private void CreatePageIcons()
		{	
			for(int i = 0; i < _maxPageNum; i++)
			{
				Image newIcon = GameObject.Instantiate(_pageIconPrefab).GetComponent<Image>();
				_createdIcons.Add(newIcon);
				newIcon.transform.SetParent(_pageIconsGO.transform, false);
			}

			SetPageIconLighting ();
		}

		/// <summary>
		/// Gives the icon at index _currentPage-1 the up sprite and every other icon the down
		/// sprite. Runs after creation and on each page change.
		/// </summary>
		private void SetPageIconLighting()
		{
			for (int i = 0; i < _createdIcons.Count; i++) {
				var icon = _createdIcons [i];

				if (i == _currentPage - 1) {
					icon.sprite = _buttonUpTexture;
				} else {
					icon.sprite = _buttonDownTexture;
				}
			}
		}

		private void ChangePage(int page)
		{	
			// Out-of-range pages are ignored, so Next on the last page and Prev on the first do
			// nothing.
			if (page > _maxPageNum || page < 1) {
				return;
			}

			_currentPage = page;
			SetData ();
			SetPageIconLighting ();
		}

		public void OnClickNextButton()
		{
			if(!_animationEnd) { return; }
			ChangePage (_currentPage + 1);
		}

		public void OnClickPreButton()
		{
			if(!_animationEnd) { return; }
			ChangePage (_currentPage - 1);
		}

		private void StartStampAnimation(GameObject go)
		{
			// The stamp is moved under _stampAnimationArea with its world position kept, so it
			// stays in place on screen while it animates outside its slot. It then starts fully
			// transparent at triple scale.
			GameObject stampGO = go.FindDeep("Stamp");
			stampGO.transform.SetParent(_stampAnimationArea, true);
			Image stampImage = stampGO.GetComponent<Image> ();
			stampImage.color = new Color (1f, 1f, 1f, 0f);
			stampGO.transform.localScale = new Vector3 (3f, 3f, 1f);

			var stampResizeTween = stampGO.transform.scaleTo (1.5f, 1f, GoEaseType.QuintIn, false);
			var stampFadeTween = stampImage.colorTo (1.5f, Color.white);
			var stampShakeTween = Go.to (stampGO.transform, 0.25f, new GoTweenConfig ().shake (new Vector3 (0.5f, 0.5f), GoShakeType.Position, 1, false));	

			// Sequence: a 1.5s flow that scales down to 1 with QuintIn while fading to opaque
			// white, and plays the sound effect once both parts finish. Then a 0.25s positional
			// shake, then a 1s pause.
			var chain = new GoTweenChain ();
			var flow = new GoTweenFlow ();
			flow.insert (0, stampResizeTween);
			flow.insert (0, stampFadeTween);
			flow.setOnCompleteHandler ((t) => {
				_loginBonusSE.PlaySE();
			});
			chain.append (flow);
			chain.append (stampShakeTween);
			chain.appendDelay (1f);
			// Puts the stamp back under its slot, again keeping world position, then unlocks the
			// buttons and opens the result window.
			chain.setOnCompleteHandler ((t) => {
				stampGO.transform.SetParent(go.transform, true);
				t.destroy ();
				_animationEnd = true;
				OpenLoginBonusResultWindow();
			});

			chain.play ();
			stampGO.SetActive (true);
		}

		/// <summary>
		/// ログインボーナスで得られたアイテムを表示するWindowを表示する
		/// </summary>
		private void OpenLoginBonusResultWindow()
		{
			// Shows the item at list index _getBonusDay-1, the same day whose slot was animated;
			// the callback passed in is empty.
			var resultWindow = GameObject.Instantiate (_loginBonusResultWindowPrefab).GetComponent<LoginBonusResultWindow> ();
			resultWindow.Initialize (_loginBonusVO.master.name, _loginBonusVO.master.itemList[_getBonusDay-1], () => {
			});

			WindowManager.OpenWithModal (resultWindow, true);
		}

		public void OnClickCloseButton()
		{
			if(!_animationEnd) { return; }

			if(_onClickClose != null)
			{
				_onClickClose();
			}

			CloseAndShowOverlays();
		}

		public void CloseAndShowOverlays()
		{
			ScreenManager.Return();
			SceneLoader.Instance.mainOverlay.ShowContentButton (true);
			SceneLoader.Instance.mainOverlay.ShowReturnButton (false);
			Dispose ();
		}

		#region Unload
		/// <summary>
		/// Destroys every page icon that CreatePageIcons made and empties the list.
		/// </summary>
		protected override void Dispose ()
		{
			foreach (Image icon in _createdIcons)
			{
				GameObject.Destroy(icon.gameObject);
			}

			_createdIcons.Clear();
		}
		#endregion // Unload
	}
}
