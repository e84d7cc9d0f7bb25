/*
 * Runs the supply phase of a guild hunt. It shows how many of the required item are still needed,
 * a hold-to-repeat stepper that picks how many to send, a cool-time countdown that replaces the
 * stepper until next_huntable_at, and the areas and running raids where the item drops. A
 * successful send goes through huntingProxy.Supply, lowers the local item count, and hands the new
 * VO and the previous status to the callback given at initialization. The screen can also push new
 * totals in through UpdateSupplyData or UpdateSupplyNum.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Jalriren.UI;
using Jalriren.Util;

namespace Scenes.Guild
{
	public class GuildHuntSupplyModule : MonoBehaviour
	{

		[SerializeField] private ItemIcon _requiredItemIcon;

		[SerializeField] private Text _supplyTitle;
		[SerializeField] private GameObject _itemAmountInfoGO;
		[SerializeField] private Text _requiredItemAmountText;
		[SerializeField] private Image _requiredItemAmountGauge;
		
		[SerializeField] private GameObject _supplyInfoGO;
		[SerializeField] private Text _selectedAmountText;
		[SerializeField] private ItemIcon _requiredItemMiniIcon;
		[SerializeField] private Text _possessionText;
		[SerializeField] private ShadingButton _decreaseButton;
		[SerializeField] private ShadingButton _increaseButton;
		
		[SerializeField] private GameObject _coolTimeInfoGO;
		[SerializeField] private Text _coolTimeText;

		[SerializeField] private ShadingButton _supplyButton;

		[SerializeField] private GameObject _dropAreaListGO;
		[SerializeField] private GameObject _dropAreaListItemPrefab;

		[SerializeField] private GameObject _eventDropAreaTextGO;
		
		private HuntingVO _huntingVO;
		private bool _isEvent;
		private List<HuntDropAreaListItem> _dropAreaListItemList;
		
		/// <summary>
		/// Receives the VO returned by the server together with the status the hunt had before the
		/// supply.
		/// </summary>
		private Action<HuntingVO, HuntingVO.STATUS> _changeStateCallback;

		/// <summary>
		/// _sendNum is the amount chosen to send. _haveNum is the amount the player owns.
		/// _remainNum is the amount still needed. The stepper keeps _sendNum between 0 and the
		/// smaller of the other two.
		/// </summary>
		private int _sendNum;
		private int _haveNum;
		private int _remainNum;
		private bool _isCoolTime;
		
		/// <summary>
		/// Hold-repeat delays: the first repeat waits 0.5 s, each later one waits 0.2 s less, never
		/// below 0.1 s. One timer is shared by both buttons.
		/// </summary>
		private const float FIRST_UPDATE_TIME = 0.5f;
		private float _updateTime = 0.5f;
		private const float MAX_UPDATE_TIME = 0.1f;
		
		[SerializeField] private ShadingButton _rightButton;
		private bool _pushingRightButton = false;
		
		[SerializeField] private ShadingButton _leftButton;
		private bool _pushingLeftButton = false;

		/// <summary>
		/// The list is recreated before CreateDropAreaList, because ClearListItems iterates it.
		/// Button handlers are rebound and the hold flags reset, so a re-initialization never
		/// resumes a repeat.
		/// </summary>
		public void InitializeSupplyModule(HuntingVO huntingVO, Action<HuntingVO, HuntingVO.STATUS> changeStateCallback, bool isEvent = false)
		{
			_huntingVO = huntingVO;
			_isEvent = isEvent;
			_changeStateCallback = changeStateCallback;

			_isCoolTime = _huntingVO.inCoolTime;

			ItemMasterVO requiredItemMasterVO = _huntingVO.masterVO.required_item_master;

			_supplyTitle.text = requiredItemMasterVO.name + "集め";
			this._requiredItemIcon.SetItemIcon(requiredItemMasterVO);
			this._requiredItemMiniIcon.SetItemIcon(requiredItemMasterVO);

			_dropAreaListItemList = new List<HuntDropAreaListItem>();

			if (_isCoolTime) {
				SetCoolTimeInfo(huntingVO);
			} else {
				SetSupplyInfo();
			}

			CreateDropAreaList();

			_rightButton.onPressed = OnClickIncrease;
			_rightButton.onReleased = UpIncrease;
			_pushingRightButton = false;

			_leftButton.onPressed = OnClickDecrease;
			_leftButton.onReleased = UpDecrease;
			_pushingLeftButton = false;
		}

		private void SetSupplyInfo()
		{
			_itemAmountInfoGO.SetActive(true);
			_supplyInfoGO.SetActive(true);
			_coolTimeInfoGO.SetActive(false);
			_supplyButton.interactable = true;
			
			UpdateSupplyData(_huntingVO, true);
		}

		private void SetCoolTimeInfo(HuntingVO huntingVO)
		{
			_itemAmountInfoGO.SetActive(false);
			_supplyInfoGO.SetActive(false);
			_coolTimeInfoGO.SetActive(true);
			_supplyButton.interactable = false;

			ItemMasterVO requiredItemMasterVO = huntingVO.masterVO.required_item_master;
			_haveNum = requiredItemMasterVO.have_num;

			_possessionText.text = Utils.ConvertIntegerToCommaString(_haveNum);

			UpdateCoolTime();
		}

		/// <summary>
		/// Example: required 100 and item_num 40 give a gauge of 0.4 and 60 remaining. Owning 25
		/// sets the first choice to 25. On later updates the choice is only re-clamped when the
		/// remaining amount falls below it.
		/// </summary>
		public void UpdateSupplyData(HuntingVO huntingVO, bool isFirst = false)
		{
			ItemMasterVO requiredItemMasterVO = huntingVO.masterVO.required_item_master;

			_requiredItemAmountGauge.fillAmount = (float)huntingVO.item_num / (float)huntingVO.masterVO.required_item_num;

			_haveNum = requiredItemMasterVO.have_num;
			_remainNum = huntingVO.masterVO.required_item_num - huntingVO.item_num;

			_requiredItemAmountText.text = "残り" + _remainNum + "枚" + " / " + "必要数" + huntingVO.masterVO.required_item_num + "枚";

			if (isFirst || _remainNum < _sendNum) {
				int num = _haveNum < _remainNum ? _haveNum : _remainNum;
				UpdateData(num);
			}
			_possessionText.text = Utils.ConvertIntegerToCommaString(_haveNum);
		}

		/// <summary>
		/// Overwrites the stored count with an externally supplied total and redraws.
		/// </summary>
		public void UpdateSupplyNum(int itemNum)
		{
			_huntingVO.item_num = itemNum;
			UpdateSupplyData(this._huntingVO);
		}

		/// <summary>
		/// Event hunts show only a text notice. Otherwise every area code gets a row. Raids get a
		/// row only while App.Now lies between beginning_at and end_at inclusive.
		/// </summary>
		private void CreateDropAreaList()
		{
			ClearListItems();

			_eventDropAreaTextGO.SetActiveEx(false);

			if (_isEvent) {
				_eventDropAreaTextGO.SetActive(true);
				return;
			}

			foreach (int code in _huntingVO.masterVO.area_codes) {
				HuntDropAreaListItem areaDropItem = Instantiate(_dropAreaListItemPrefab).GetComponent<HuntDropAreaListItem>();
				AreaMasterVO areaMasterVO = MasterVO.Instance.AreaMasterDic[code];
				areaDropItem.Initialize(areaMasterVO, null);
				areaDropItem.transform.SetParent(_dropAreaListGO.transform, false);
				_dropAreaListItemList.Add(areaDropItem);
			}

			foreach (int code in _huntingVO.masterVO.raid_codes) {
				RaidMasterVO raidMasterVO = MasterVO.Instance.RaidMasterDic[code];
				if (raidMasterVO.beginning_at > App.Now || App.Now > raidMasterVO.end_at) {
					continue;
				}
				HuntDropAreaListItem raidDropItem = Instantiate(_dropAreaListItemPrefab).GetComponent<HuntDropAreaListItem>();
				raidDropItem.Initialize(null, raidMasterVO);
				raidDropItem.transform.SetParent(_dropAreaListGO.transform, false);
				_dropAreaListItemList.Add(raidDropItem);
			}
		}

		/// <summary>
		/// Every change of the chosen amount goes through here so the label and all three buttons
		/// stay consistent.
		/// </summary>
		private void UpdateData(int toNum)
		{
			this._sendNum = toNum;
			_selectedAmountText.text = _sendNum + "枚";
			_increaseButton.interactable = AbleToIncrease();
			_decreaseButton.interactable = AbleToDecrease();
			_supplyButton.interactable = AbleToSupply();
		}

		public void OnClickDecrease()
		{
			_updateTime = FIRST_UPDATE_TIME;
			_pushingLeftButton = true;
			OnDecrease();
		}

		/// <summary>
		/// Steps once, then schedules itself again by name, so the count keeps falling until zero
		/// is reached or UpDecrease clears the flag.
		/// </summary>
		public void OnDecrease()
		{
			if (!AbleToDecrease()) {
				return;
			}

			if (!_pushingLeftButton)
			{
				return;
			}

			UpdateData(_sendNum - 1);

			Invoke("OnDecrease", _updateTime);
			_updateTime -= 0.2f;
			if (MAX_UPDATE_TIME > _updateTime) {
				_updateTime = MAX_UPDATE_TIME;
			}
		}

		private bool AbleToDecrease()
		{
			if (0 >= _sendNum) {
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Cancels the pending repeat and clears the flag, so an already queued call also stops.
		/// </summary>
		public void UpDecrease()
		{
			if (IsInvoking("OnDecrease"))
			{
				CancelInvoke("OnDecrease");
			}
			
			_pushingLeftButton = false;
		}
		
		public void OnClickIncrease()
		{
			_pushingRightButton = true;
			_updateTime = FIRST_UPDATE_TIME;
			OnIncrease();
		}

		/// <summary>
		/// Mirrors OnDecrease, stepping up until AbleToIncrease fails or the button is released.
		/// </summary>
		public void OnIncrease()
		{
			if (!AbleToIncrease()) {
				return;
			}

			if (!_pushingRightButton)
			{
				return;
			}

			UpdateData(_sendNum + 1);

			Invoke("OnIncrease", _updateTime);
			_updateTime -= 0.2f;
			if (MAX_UPDATE_TIME > _updateTime) {
				_updateTime = MAX_UPDATE_TIME;
			}
		}

		public void UpIncrease()
		{
			if (IsInvoking("OnIncrease"))
			{
				CancelInvoke("OnIncrease");
			}

			_pushingRightButton = false;
		}

		/// <summary>
		/// Blocks increases at the owned amount or the remaining amount, whichever is reached
		/// first.
		/// </summary>
		private bool AbleToIncrease()
		{
			if (_haveNum <= _sendNum || _remainNum <= _sendNum) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Counts down every frame only during cool time. UpdateCoolTime clears the flag when it
		/// expires.
		/// </summary>
		public void Update()
		{
			if (_huntingVO == null || !_isCoolTime) {
				return;
			}

			UpdateCoolTime();
		}

		/// <summary>
		/// Under an hour it shows minutes and seconds, otherwise hours and minutes. When the time
		/// is up, it switches to the supply layout, which recomputes the selection.
		/// </summary>
		private void UpdateCoolTime()
		{
			System.TimeSpan timeSpan = _huntingVO.next_huntable_at - App.Now;
			if (timeSpan.Hours == 0) {
				_coolTimeText.text = string.Format("{0:D1}"+"分"+"{1:D2}"+"秒", timeSpan.Minutes, timeSpan.Seconds);
			} else {
				_coolTimeText.text = string.Format("{0:D1}"+"時間"+"{1:D2}"+"分", timeSpan.Hours, timeSpan.Minutes);
			}

			if (timeSpan.TotalSeconds <= 0) {
				_isCoolTime = false;
				SetSupplyInfo();
			}
		}

		public void OnClickHelpButton()
		{
			App.webView.Show(ServerConfig.Instance.siteHost + "/help/show_010", "ヘルプ");
		}

		/// <summary>
		/// Sending is allowed only for a nonzero amount that does not exceed what is owned.
		/// </summary>
		private bool AbleToSupply()
		{
			if (_sendNum == 0 || _sendNum > _haveNum) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// The local item count is lowered by the amount sent. The previous status is read before
		/// the stored VO is replaced, so the callback can tell which transition happened.
		/// </summary>
		public void OnCluckSupplyButton()
		{
			if (!AbleToSupply()) {
				return;
			}

			App.proxy.huntingProxy.Supply(_sendNum, _huntingVO.hunting_code, (huntingVO) => {
				ItemVO itemVO = App.core.items.FirstOrDefault(a => a.item_code == _huntingVO.masterVO.required_item_code);
				itemVO.num -= _sendNum;

				SetSupplyInfo();

				int beforeState = _huntingVO.status;
				this._huntingVO = huntingVO;

				if (_changeStateCallback != null) {
					_changeStateCallback(huntingVO, (HuntingVO.STATUS)beforeState);
				}
			});
		}
		
		/// <summary>
		/// Destroys the tracked rows, then any other children of the container, and empties the
		/// list.
		/// </summary>
		private void ClearListItems()
		{
			foreach (HuntDropAreaListItem item in _dropAreaListItemList)
			{
				Destroy(item.gameObject);
			}
			_dropAreaListGO.transform.DestroyAllChild();
			_dropAreaListItemList.Clear();
		}
	}
}
