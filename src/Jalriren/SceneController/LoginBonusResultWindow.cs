/*
 * Modal window that shows one login-bonus item: its icon, name, amount and a title string.
 * Initialize fills the fields and stores an optional callback. Tapping the modal and pressing the
 * close button take the same path: the window closes and then the callback runs. Dispose destroys
 * the window's own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;
using System;

namespace Jalriren.SceneController
{
	public class LoginBonusResultWindow : WindowBase
	{
		[SerializeField] private ItemIcon _itemIcon;
		[SerializeField] private Text _nameText;
		[SerializeField] private Text _getNumText;
		[SerializeField] private Text _titleNameText;

		private Action _callback;

		/// <summary>
		/// Returns a new delegate on each read that routes a modal tap to OnClickCloseButton, so
		/// both ways of closing behave alike.
		/// </summary>
		public override System.Action onClickModal {
			get {
				return () => {
					OnClickCloseButton ();
				};
			}
		}

		/// <summary>
		/// ログインボーナスで得たアイテムを表示する
		/// </summary>
		/// <param name="title">タイトル</param>
		/// <param name="loginBonusItemMasterVO">ログインボーナスアイテムマスターVO</param>
		/// <param name="callback">Callback.</param>
		public void Initialize (string title, LoginBonusItemMasterVO loginBonusItemMasterVO, Action callback)
		{
			_callback = callback;

			_itemIcon.SetItemIcon (loginBonusItemMasterVO.item_master);
			_nameText.text = loginBonusItemMasterVO.item_master.name;
			_getNumText.text = loginBonusItemMasterVO.amount.ToString ();
			_titleNameText.text = title;
		}

		public void OnClickCloseButton ()
		{
			// Close runs before the callback, so the callback sees the window already closed.
			Close ();

			if (_callback != null) {
				_callback ();
			}
		}

		#region Unload

		protected override void Dispose ()
		{
			base.Dispose ();
			// The window is instantiated from a prefab, so disposing it also removes its
			// GameObject.
			Destroy (this.gameObject);
		}
		#endregion // Unload
	}
}
