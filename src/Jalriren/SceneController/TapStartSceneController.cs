/*
 * Runs the title screen. Once the scene has entered it asks the server for the access point, and
 * taps do nothing useful until that callback arrives. After that, a tap logs in with the saved ID
 * when LoginID allows it; otherwise it opens the backup login window, which offers Twitter,
 * Facebook or plain login. The handover-code window also ends in Login, which finishes the first
 * download before starting the uuid login.
 */
using System;
using UnityEngine;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using TwitterKit.Unity;
using Facebook.Unity;

namespace Jalriren.SceneController
{
    /// <summary>
    /// タイトル（タップでスタート）のシーン
    /// </summary>
    public class TapStartSceneController : SceneControllerBase
    {
        public const string SCENE_NAME = "TapStart";

        public override string sceneName
        {
            get { return SCENE_NAME; }
        }

        public override DisplayType displayType
        {
            get { return DisplayType.Title; }
        }

        [SerializeField] private GameObject _backupLoginWindowPrefab;
        [SerializeField] private GameObject _inputHangOverCodeWindowPrefab;
        [SerializeField] private UnityEngine.UI.Text _tapStartText;

        /// <summary>
        /// アクセスポイントからサーバーの設定を受け取るまでタップを受け付けない。
        /// </summary>
        private bool _isReady = false;

        protected override void Awake()
        {
            base.Awake();
            // タイトルにメニューバーは出さない（ゲームから戻された時も）
            onBeforeEnter += () => SceneLoader.Instance.QuitOverlay(true);
            // Added to onEnterComplete, so the query starts only after the scene is shown. Taps
            // that come before its callback go to the retry branch of OnClickTapStart.
            onEnterComplete += GetAccessPoint;
        }

        /// <summary>
        /// 最初の接続先（ServerConfig の既定）にアクセスポイントを問い合わせる。メンテナンス中・
        /// 強制アップデートの時は GameProxy がウィンドウを出し、ここへは戻らない。
        /// </summary>
        private void GetAccessPoint()
        {
            // The Build field of VersionChecker's version is sent as a string, alongside
            // Application.version.
            var buildNumber = new Jalriren.Proxy.VersionChecker().GetVersion().Build.ToString();
            App.proxy.gameProxy.GetAccessPoint(ServerConfig.Instance.apiHost, Application.version, buildNumber, apiHost =>
            {
                // Only this callback sets _isReady, which opens all three button handlers.
                _isReady = true;
                _tapStartText.text = "タップしてスタート";
            });
        }

        /// <summary>
        /// 画面のタップ。保存済みの uuid があればそのままログインし、無ければ
        /// バックアップ（SNS 連携）からのログインか新規のログインかを選ばせる。
        /// </summary>
        public void OnClickTapStart()
        {
            if (!_isReady)
            {
                // アクセスポイントに繋がらなかった時は、タップでもう一度問い合わせる
                GetAccessPoint();
                return;
            }
            // With a usable saved login ID the player goes straight to Login. Otherwise the backup
            // window opens.
            if (SavableSingleton<LoginID>.Instance.CanLogin())
            {
                Login();
            }
            else
            {
                OnClickBackupLoginButton();
            }
        }

        public void OnClickBackupLoginButton()
        {
            if (!_isReady)
            {
                return;
            }
            var window = Instantiate(_backupLoginWindowPrefab).GetComponent<BackupLoginWindow>();
            // The window gets three callbacks in this order: Twitter login, Facebook login, then
            // Login itself.
            window.Initialize(TwitterLogin, FacebookLogin, Login);
            WindowManager.OpenWithModal(window);
        }

        /// <summary>
        /// 機種変更コードの入力。引き継げたらそのアカウントでログインする。
        /// </summary>
        public void OnClickHangOverButton()
        {
            if (!_isReady)
            {
                return;
            }
            // The flag is static and shared by every InputHangOverCodeWindow, so it is set to
            // false before this window is created.
            InputHangOverCodeWindow.isFromPlayerCreate = false;
            var window = Instantiate(_inputHangOverCodeWindowPrefab).GetComponent<InputHangOverCodeWindow>();
            window.onComplete = Login;
            WindowManager.OpenWithModal(window);
        }

        /// <summary>
        /// タイトルに戻った後（MasterVO が消えている）も、マスターから読み直してログインする。
        /// </summary>
        private void Login()
        {
            // UuidLoginStart waits for FirstDownload to finish. The download's result i is unused,
            // and OnInitializeComplete is passed on as the completion callback.
            App.Instance.FirstDownload().Done(i => App.Instance.UuidLoginStart(App.Instance.OnInitializeComplete));
        }

        private void TwitterLogin()
        {
            Twitter.LogIn(session =>
            {
                // After a successful Twitter sign-in, the Twitter token stored in LoginID is
                // cleared before Login runs.
                SavableSingleton<LoginID>.Instance.ClearTwitterToken();
                Login();
            }, error =>
            {
                // Passing true removes the error dialog's modal as soon as the dialog starts to
                // close.
                WindowManager.OpenWithModal(ConfirmWindow.Build("ログイン失敗", "Twitterでログインできませんでした。", null, "閉じる"), true);
            });
        }

        private void FacebookLogin()
        {
            // The request uses an empty permission list. A cancelled sign-in and one with an error
            // message both show the same failure dialog and stop there.
            FB.LogInWithReadPermissions(new System.Collections.Generic.List<string>(), result =>
            {
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
                {
                    WindowManager.OpenWithModal(ConfirmWindow.Build("ログイン失敗", "Facebookでログインできませんでした。", null, "閉じる"), true);
                    return;
                }
                SavableSingleton<LoginID>.Instance.ClearFacebookToken();
                Login();
            });
        }

        /// <summary>
        /// callback runs once the title scene has loaded, before it is shown.
        /// </summary>
        public static void Load(Action callback = null)
        {
            // The loaded controller is ignored; only the optional callback is forwarded.
            SceneLoader.Instance.LoadSceneAsync(SCENE_NAME, controller =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
        }
    }
}
