/*
 * Login-choice window whose three buttons each close the window with animation, then run the
 * action supplied to Initialize. Dispose destroys the window object after the base teardown.
 */
using Jalriren.SceneController;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Scenes.Shared
{
    /// <summary>
    /// バックアップログインウィンドウ
    /// </summary>
    public class BackupLoginWindow : WindowBase
    {
        [SerializeField]private Button _TwitterLoginButton;//!< Twitterログインボタン    
        [SerializeField]private Button _facebookLoginButton;//!< Facebookログインボタン    
        [SerializeField]private Button _loginButton;//!< ログインボタン

		/// <summary>
		/// 初期化処理
		/// </summary>
		public void Initialize(Action TwitterLoginAction,Action FacebookLoginAction, Action loginAction)
        {
			// Listeners are added on every Initialize call, so initializing twice runs each action
			// twice per click.
			this._TwitterLoginButton.onClick.AddListener(() =>
            {
                this.AnimationClose();
                TwitterLoginAction();
            });

            _facebookLoginButton.onClick.AddListener(() =>
            {
                this.AnimationClose();
                FacebookLoginAction();
            });

            this._loginButton.onClick.AddListener(() =>
            {
                this.AnimationClose();
                loginAction();
            });
        }

		/// <summary>
		/// 終了時処理
		/// </summary>
		protected override void Dispose()
		{
			base.Dispose();
			// Destroying after base.Dispose removes the window's GameObject once its base teardown
			// has run.
			Destroy(this.gameObject);
		}
	}
}
