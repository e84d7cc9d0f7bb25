/*
 * One row of the present table. UpdateContent fills the icon, a "name×count" title, the subject
 * and the time-limit text, and keeps the row data for the receive button. A receive first checks
 * the stamina cap, then asks the server, loads a voice and passes the present to the row's
 * callback (set by the window) before playing the voice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;

namespace Jalriren.SceneController
{
	public class PresentListItem : TableViewCell<PresentListItemVO>
	{

		#region Inspector
		[SerializeField] ItemIcon _itemIcon;
		[SerializeField] KeyRingIcon _keyRingIcon;
		[SerializeField] KatagamiIcon _katagamiIcon;
		[SerializeField] AvatarIcon _avatarIcon;
		[SerializeField] GardenObjectIcon _gardenObjectIcon;

		[SerializeField] Text _textGroupText;
		[SerializeField] Text _textGroupBody;
		[SerializeField] Button _receiveButton;
		[SerializeField] Text _receiveTime;
		#endregion
		CanvasGroup _canvasGroup;
		CanvasGroup canvasGroup {
			get {
				if (_canvasGroup == null) {
					_canvasGroup = GetComponent<CanvasGroup> ();
				}
				return _canvasGroup;
			}
		}

		PresentListItemVO _itemData;

		public override void UpdateContent (PresentListItemVO itemData)
		{
			SetIconTexture(itemData.presentVO.itemVO);
			// Example: a master name with attach_num 5 shows as the name followed by "×5".
			_textGroupText.text = itemData.presentVO.itemVO.master.name + "×" + itemData.presentVO.attach_num;
			_textGroupBody.text = itemData.presentVO.subject;
			_receiveTime.text = itemData.presentVO.time_limit_words;

			// Kept for OnClickReceiveButton; a reused cell overwrites it with each update.
			_itemData = itemData;
		}

		#region private

		/// <summary>
		/// Hides all five icons first so a reused cell never shows the previous icon. Kind 1 looks
		/// up a key ring by kind_code, 120, 130 and 7 use their own icons, and every other kind
		/// uses the plain item icon.
		/// </summary>
		void SetIconTexture (ItemVO item)
		{
			_itemIcon.gameObject.SetActive(false);
			_keyRingIcon.gameObject.SetActive(false);
			_katagamiIcon.gameObject.SetActive(false);
			_gardenObjectIcon.gameObject.SetActive(false);
			_avatarIcon.gameObject.SetActive(false);

			switch (item.master.kind) {
			case 1:
				_keyRingIcon.gameObject.SetActive (true);
				_keyRingIcon.Initialize (Core.App.core.keyRingMasterDic[item.master.kind_code]);
				break;
			case 120:
				_katagamiIcon.gameObject.SetActive (true);
				_katagamiIcon.Initialize (item.master);
				break;
			case 130:
				_avatarIcon.gameObject.SetActive (true);
				_avatarIcon.Initialize (item.master);
				break;
			case 7:
				_gardenObjectIcon.gameObject.SetActive (true);
				_gardenObjectIcon.SetGardenObjectIcon (item.master);
				break;
			default:
				_itemIcon.gameObject.SetActive(true);
				_itemIcon.SetItemIcon(item.master);
				break;
			}
		}

		#endregion

		#region Callback
		public void OnClickReceiveButton()
		{
            // Only AP items are checked. Example: ap 90, attach_num 20 and max_ap 100 give 110,
            // over the cap, so the receive is refused; reaching exactly max_ap is allowed.
            if (_itemData.presentVO.isApItem && App.core.playerVO.ap + _itemData.presentVO.attach_num > App.core.gameInfoVO.max_ap)
            {
                SceneController.WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "スタミナ上限を超えるため受け取れません。", null, "閉じる"), true);
                return;
            }

            // The callback runs before the voice plays, so the window's reward window and redraw
            // come first.
            App.proxy.presentBoxProxy.ReceivePresent(_itemData.presentVO, (bool rankUped) => {
                VoiceMasterVO.LoadVoice(17, 0, _itemData.pickedNpcCode, (VoiceMasterVO voice) => {
                    _itemData.callBack(new List<PresentVO> { _itemData.presentVO }, rankUped);
                    Jalriren.Core.SoundManager.Instance.PlayVoice(voice.voice_path);
                }, true);
            });
		}

		#endregion
	}
}
