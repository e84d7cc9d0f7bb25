/*
 * Window that takes a transfer code and password. Yes passes them to onYesClick and closes,
 * animated by default. No only closes. Both handlers ignore clicks unless the window is fully
 * Opened. onYesClick keeps a login ID on device, requests the transfer, and on success stores that
 * ID, then shows a notice whose close runs onComplete.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;

namespace Jalriren.SceneController
{
    public class InputHangOverCodeWindow : WindowBase
	{
		private Button _yesButton;
		private Button _noButton;
		private InputField codeInputField;
		private InputField passInputField;

		public override WindowType windowType{ get { return WindowType.YesNo; } }
		public override Action onClickModal{ get { return null; } }

		public Action onComplete;
	/// <summary>
	/// Looked up once by object name on first use, then cached.
	/// </summary>
	private Button yesButton
		{
			get
			{
				if (this._yesButton == null)
				{
					this._yesButton = this.FindDeep("YesButton").GetComponent<Button>();
				}
				return this._yesButton;
			}
		}

		private Button noButton
		{
			get
			{
				if (this._noButton == null)
				{
					this._noButton = this.FindDeep("NoButton").GetComponent<Button>();
				}
				return this._noButton;
			}
		}

		bool _animation = true;

	public static bool isFromPlayerCreate = true;

	protected override void Awake()
		{
			base.Awake();

			codeInputField = this.FindDeep("HangOverCodeInputField").GetComponent<InputField>();
			passInputField = this.FindDeep("HangOverPasswordInputField").GetComponent<InputField>();

		this.yesButton.onClick.AddListener(() =>
		{
			// Ignoring clicks outside Opened prevents a second submission while the window is
			// animating or closing.
			if (this.mode != Mode.Opened) { return; }
				// The window closes right after the request is sent; the result arrives later in
				// the Transfer callback.
				this.onYesClick(codeInputField.text, passInputField.text, this.onComplete);

			if (_animation)
				this.AnimationClose();
			else
				this.Close();
		});

		this.noButton.onClick.AddListener(() =>
		{
			if (this.mode != Mode.Opened) { return; }
			if (_animation)
				this.AnimationClose();
			else
				this.Close();
		});
	}

	private Action<string, string, Action> onYesClick = (code, pass, onComplete) =>
	{
		// 旧データの保持
		string uuid;
		var isSame = false;
		// The first attempt creates a GUID and saves it before the request. A retry after a failed
		// transfer reuses it and sends isSame as true.
		if (SavableSingleton<TemporaryLoginID>.Instance.uuid == string.Empty)
		{
			uuid = Guid.NewGuid().ToString();
			SavableSingleton<TemporaryLoginID>.Instance.uuid = uuid;
			SavableSingleton<TemporaryLoginID>.Instance.Save();
		}
		else
		{
			uuid = SavableSingleton<TemporaryLoginID>.Instance.uuid;
			isSame = true;
		}
		App.proxy.userProxy.Transfer(code, pass, uuid, (int)PlayerVO.osType, isSame, (json) =>
			{
				// On success the temporary ID becomes the login ID, and the temporary store is
				// reset for the next transfer.
				SavableSingleton<LoginID>.Instance.uuid = uuid;
				SavableSingleton<LoginID>.Instance.Save();
				SavableSingleton<TemporaryLoginID>.Instance.Reset();
 WindowManager.OpenWithModal(ConfirmWindow.Build("お知らせ", "機種変更が完了しました。", ()=>
 { 
     if(onComplete != null)
     {
         onComplete();
     }
 }, "閉じる"));
});
	};

	/// <summary>
	/// 終了時処理
	/// </summary>
	protected override void Dispose()
	{
		// Listeners added in Awake are removed before the base teardown and the object is
		// destroyed.
		this.yesButton.onClick.RemoveAllListeners();
		this.noButton.onClick.RemoveAllListeners();
		base.Dispose();
		Destroy(gameObject);
	}
}
}
