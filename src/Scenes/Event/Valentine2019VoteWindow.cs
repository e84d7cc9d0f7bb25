/*
 * Lets the player choose how many TICKET_CODE items to give one shikihime, then submits them.
 * Initialize reads the held count once into _haveVoteTicketNum. Every count change goes through
 * UpdateData, which redraws the texts and re-enables the arrow and decide buttons from
 * AbleToRight, AbleToLeft and AbleToDecide. Holding an arrow repeats steps through Invoke until
 * release cancels them. Deciding sends the vote, plays the returned story, shows a confirmation
 * and then opens a refreshed list window.
 */
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;

namespace Scenes.Event
{
	public class Valentine2019VoteWindow : WindowBase
	{
		public const int TICKET_CODE = 48;
		
		private ShikihimeMasterVO _shikihimeMasterVO;
		private ItemMasterVO _voteItemMaster;
		private int _sendNum;
		private int _haveVoteTicketNum;
		[SerializeField] private Text _description;
		[SerializeField] private Text _sendNumText;
		[SerializeField] private Text _haveNumText;

		[SerializeField] private ShadingButton _rightButton;
		private bool _pushingRightButton;
		[SerializeField] private ShadingButton _leftButton;
		private bool _pushingLeftButton;
		/// <summary>
		/// Delay before the next repeated step. It starts at FIRST_UPDATE_TIME and shrinks by 0.098
		/// per step, never going below MAX_UPDATE_TIME, so the gaps run 0.5, 0.402, 0.304, 0.206
		/// and 0.108 seconds, then about 0.01.
		/// </summary>
		private float _updateTime = 0.5f;
		const float FIRST_UPDATE_TIME = 0.5f;
		const float MAX_UPDATE_TIME = 0.01f;
		
		[SerializeField] private ShadingButton _decideButton;
		[SerializeField] private GameObject _voteWindow;

		public void Initialize(ShikihimeMasterVO shikihimeMasterVO)
		{
			_shikihimeMasterVO = shikihimeMasterVO;
			_voteItemMaster = MasterVO.Instance.ItemMasterVOs.Find(a => a.code == TICKET_CODE);
			_haveVoteTicketNum = _voteItemMaster.have_num;
			_haveNumText.text = _voteItemMaster.name + "の所持数：" + string.Format("{0:#,0}", _haveVoteTicketNum) + " → <color=red>" + string.Format("{0:#,0}", _haveVoteTicketNum - _sendNum) + "</color>";
			UpdateData(0);

			_description.text = shikihimeMasterVO.name + "に渡す" +_voteItemMaster.name + "の数";

			_rightButton.onPressed = OnClickRight;
			_rightButton.onReleased = UpRight;
			_pushingRightButton = false;
			_leftButton.onPressed = OnClickLeft;
			_leftButton.onReleased = UpLeft;
			_pushingLeftButton = false;
		}

		public void OnClickMax()
		{
			while (AbleToRight())
			{
				UpdateData(_voteItemMaster.have_num);
			}
		}

		private void UpdateData(int toNum)
		{
			// All display and button state is derived here from _sendNum and the held count, so
			// callers only pass the new count.
			_sendNum = toNum;

			_sendNumText.text = _sendNum.ToString();
			_haveNumText.text = _voteItemMaster.name + "の所持数：" + string.Format("{0:#,0}", _haveVoteTicketNum) + " → <color=red>" + string.Format("{0:#,0}", _haveVoteTicketNum - _sendNum) + "</color>";
			_rightButton.interactable = AbleToRight();
			_leftButton.interactable = AbleToLeft();
			_decideButton.interactable = AbleToDecide();
		}

		public void OnClickRight()
		{
			_pushingRightButton = true;
			_updateTime = FIRST_UPDATE_TIME;
			OnRight();
		}

		public void OnRight()
		{
			if(!AbleToRight()) return;
			if(!_pushingRightButton) return;
			UpdateData(_sendNum+1);

			// Each step schedules the next one by method name. The pressed flag and the limit
			// check above end the chain when the button is released or the count reaches a bound.
			Invoke("OnRight", _updateTime);
			_updateTime -= 0.098f;
			if (MAX_UPDATE_TIME > _updateTime) _updateTime = MAX_UPDATE_TIME;
		}

		public void UpRight()
		{
			// Cancelling the pending call stops the repeat at once, and clearing the flag keeps a
			// step that is already running from scheduling another.
			if (IsInvoking("OnRight")) CancelInvoke("OnRight");
			_pushingRightButton = false;
		}

		public void OnClickLeft()
		{
			_updateTime = FIRST_UPDATE_TIME;
			_pushingLeftButton = true;
			OnLeft();
		}

		public void OnLeft()
		{
			if(!AbleToLeft()) return;
			if(!_pushingLeftButton) return;
			UpdateData(_sendNum-1);
			
			Invoke("OnLeft", _updateTime);
			_updateTime -= 0.098f;
			if (MAX_UPDATE_TIME > _updateTime) _updateTime = MAX_UPDATE_TIME;
		}

		public void UpLeft()
		{
			if (IsInvoking("OnLeft")) CancelInvoke("OnLeft");
			_pushingLeftButton = false;
		}

		public void OnClickDecide()
		{
			if(!AbleToDecide()) return;
			// The nested callbacks run in order: the vote is sent, all windows close, and the
			// story for the returned code is fetched and played. Then a confirmation is shown, and
			// accepting it fetches the latest vote status and opens a new list window from the
			// _voteWindow prefab.
			App.proxy.eventProxy.Valentine2019Vote(_shikihimeMasterVO.code, _sendNum, storyCode =>
			{
				WindowManager.CloseAllWindow();
				App.proxy.storyProxy.StoryScenes(storyCode, storyVO =>
				{
					StoryManager.Instance.storyPlay(storyVO, ()=>
					{
						var window = ConfirmWindow.Build("確認",_shikihimeMasterVO.name +"からちょこを"+ _sendNum + "個受け取りました",()=>
						{
							App.proxy.eventProxy.Valentine2019VoteStatus(vos =>
							{
								var voteWindow = Instantiate(_voteWindow).GetComponent<Valentine2019ShikihimeListWindow>();
								voteWindow.Initialize(vos);
								WindowManager.OpenWithModal(voteWindow, true);	
							});
						},"閉じる");
						WindowManager.OpenWithModal(window, true);
					}, null, false);
				});
			});
		}

		private bool AbleToRight()
		{
			// Example: holding 5 with 5 chosen disables the right arrow; with 4 chosen, one more
			// step is allowed.
			if(_haveVoteTicketNum <= _sendNum) return false;
			return true;
		}

		private bool AbleToLeft()
		{
			if(0 >= _sendNum) return false;
			return true;
		}

		private bool AbleToDecide()
		{
			// A count of zero is never submitted, and neither is a count above the held amount.
			if(_sendNum == 0 || _sendNum > _haveVoteTicketNum) return false;
			return true;
		}

		public void OnClickCloseButton()
		{
			AnimationClose(null);
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
