/*
 * Shows whether the account is linked to Twitter and to Facebook, and lets the player link or
 * unlink each one. Link state is read from the saved LoginID singleton. Initialize sets the
 * buttons and labels from that state and is called again after each successful change. Linking
 * runs the platform login first and only then registers the link with the game server through
 * userProxy. Unlinking asks for a yes/no confirmation, tells the server, then logs out locally and
 * clears the stored token. Facebook unlinking also revokes the app's permissions through the Graph
 * API and waits for the SDK to report logout before showing the result.
 */
using Jalriren.Core;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using TwitterKit.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class SNSLinkWindow : WindowBase
    {
        /// <summary>
        /// Each platform has a link button and a release button, and Initialize keeps exactly one
        /// of each pair active.
        /// </summary>
        [SerializeField]
        private GameObject _twitterLinkButton;

        [SerializeField]
        private GameObject _twitterReleaseButton;

        [SerializeField]
        private GameObject _facebookLinkButton;

        [SerializeField]
        private GameObject _facebookReleaseButton;

        [SerializeField]
        private Text _twitterText;

        [SerializeField]
        private Text _facebookText;

        /// <summary>
        /// The most time, counted in accumulated frame time, that WaitLogOutFaceBook waits for
        /// FB.IsLoggedIn to turn false before it treats the logout as failed.
        /// </summary>
        private const float WAIT_SECOND_FOR_LOGOUT_FACEBOOK = 10f;

        public void Initialize()
        {
            // CanLoginTwitter is read as the linked flag. False shows the link button and the
            // unlinked label; true shows the release button and the linked label. The Facebook
            // lines below follow the same pattern.
            _twitterLinkButton.SetActive(!SavableSingleton<LoginID>.Instance.CanLoginTwitter());
            _twitterReleaseButton.SetActive(SavableSingleton<LoginID>.Instance.CanLoginTwitter());
            _twitterText.text = !SavableSingleton<LoginID>.Instance.CanLoginTwitter() ? "Twitter：未連携" : "Twitter：連携中";
            _facebookLinkButton.SetActive(!SavableSingleton<LoginID>.Instance.CanLoginFacebook());
            _facebookReleaseButton.SetActive(SavableSingleton<LoginID>.Instance.CanLoginFacebook());
            _facebookText.text = !SavableSingleton<LoginID>.Instance.CanLoginFacebook() ? "Facebook：未連携" : "Facebook：連携中";
        }

        public void OnClickTwitterButton()
        {
            // The same button unlinks when a Twitter login is stored and links otherwise.
            if (SavableSingleton<LoginID>.Instance.CanLoginTwitter())
            {
                YesNoWindow yesNoWindow = YesNoWindow.Build("確認", "Twitterとのアカウント連携を解除します。よろしいですか？", delegate
                {
                    // Local logout and token clearing run only inside the server's success
                    // callback, so the stored token stays until the server has accepted the reset.
                    App.proxy.userProxy.ResetTwitterLink(delegate
                    {
                        Twitter.LogOut();
                        SavableSingleton<LoginID>.Instance.ClearTwitterToken();
                        WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "Twitterとのアカウント連携を解除しました。", null, "閉じる"), true);
                        Initialize();
                    });
                }, null, "はい", "いいえ", true);
                WindowManager.OpenWithModal(yesNoWindow, true);
            }
            else
            {
                // The Twitter login comes first. Its success callback then registers the link with
                // the server, using the token held in LoginID.
                Twitter.LogIn(delegate (TwitterSession result)
                {
                    App.proxy.userProxy.SetTwitterLink(SavableSingleton<LoginID>.Instance.twitterToken, delegate
                    {
                        WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "Twitterとのアカウント連携が完了しました。", null, "閉じる"), true);
                        Initialize();
                    }, delegate
                    {
                        // If the server rejects the link, the Twitter session and the stored token
                        // are dropped. The window still shows the link button, so it stays
                        // accurate without calling Initialize.
                        Twitter.LogOut();
                        SavableSingleton<LoginID>.Instance.ClearTwitterToken();
                        WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "Twitterとのアカウント連携に失敗しました。", null, "閉じる"), true);
                    });
                }, delegate (ApiError result)
                {
                    // The error object or its message may be null, and the failure dialog is shown
                    // either way.
                    if (result != null && result.message != null)
                    {
                        Debug.LogError(result.message);
                    }
                    WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "Twitterとのアカウント連携に失敗しました。", null, "閉じる"), true);
                });
            }
        }

        public void OnClickFacebookButton()
        {
            if (SavableSingleton<LoginID>.Instance.CanLoginFacebook())
            {
                YesNoWindow yesNoWindow = YesNoWindow.Build("確認", "Facebookとのアカウント連携を解除します。よろしいですか？", delegate
                {
                    // Success is reported only through ReleaseFacebookLink, which also revokes
                    // permissions and logs out on the Facebook side.
                    App.proxy.userProxy.ResetFacebookLink(delegate
                    {
                        ReleaseFacebookLink("Facebookとのアカウント連携を解除しました。");
                    });
                }, null, "はい", "いいえ", true);
                WindowManager.OpenWithModal(yesNoWindow, true);
            }
            else
            {
                // No extra read permissions are requested.
                List<string> perms = new List<string>();
                FB.LogInWithReadPermissions(perms, delegate (ILoginResult result)
                {
                    // A cancelled login and a non-empty Error both end in the same failure dialog;
                    // only the error text is logged.
                    if (result.Cancelled)
                    {
                        WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "Facebookとのアカウント連携に失敗しました。", null, "閉じる"), true);
                    }
                    else if (!string.IsNullOrEmpty(result.Error))
                    {
                        Debug.LogError(result.Error);
                        WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "Facebookとのアカウント連携に失敗しました。", null, "閉じる"), true);
                    }
                    else
                    {
                        App.proxy.userProxy.SetFacebookLink(SavableSingleton<LoginID>.Instance.facebookToken, delegate
                        {
                            WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "Facebookとのアカウント連携が完了しました。", null, "閉じる"), true);
                            Initialize();
                        }, delegate
                        {
                            // A server-side link failure reuses the unlink path. Facebook
                            // permissions are revoked and the local session is cleared, but the
                            // dialog shows the link-failure text.
                            ReleaseFacebookLink("Facebookとのアカウント連携に失敗しました。");
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Revokes the app's Facebook permissions, logs out and clears the stored token, then shows
        /// mainStr once the SDK reports logout. A failed revoke does not stop the logout; it only
        /// appends a second line, so the dialog reports both outcomes.
        /// </summary>
        private void ReleaseFacebookLink(string mainStr)
        {
            SceneLoader.Instance.ShowHTTPConnectionModal("通信中", true, null);
            // A DELETE on /me/permissions/ is the Graph API request that removes the permissions
            // the user granted to the app.
            FB.API("/me/permissions/", HttpMethod.DELETE, delegate (IGraphResult deleteResult)
            {
                if (!string.IsNullOrEmpty(deleteResult.Error))
                {
                    Debug.LogError(deleteResult.Error);
                    mainStr += "\nFacebook側のアプリ連携設定削除に失敗しました。";
                }
                // The connection modal is hidden here, and WaitLogOutFaceBook shows it again while
                // it waits.
                SceneLoader.Instance.HideHTTPConnectionModal(false);
                FB.LogOut();
                SavableSingleton<LoginID>.Instance.ClearFacebookToken();
                StartCoroutine(WaitLogOutFaceBook(delegate
                {
                    WindowManager.OpenWithModal(ConfirmWindow.Build("確認", mainStr, null, "閉じる"), true);
                    Initialize();
                }));
            }, null);
        }

        /// <summary>
        /// Shows the connection modal and waits until FB.IsLoggedIn is false or the time limit is
        /// passed. It runs callback only if the wait ended before the limit.
        /// </summary>
        private IEnumerator WaitLogOutFaceBook(System.Action callback)
        {
            float sec = 0f;
            SceneLoader.Instance.ShowHTTPConnectionModal("通信中", true, null);
            yield return new WaitWhile(delegate
            {
                // The predicate runs once per frame, so sec sums frame times; at 60 fps it reaches
                // 10 after about 600 frames.
                sec += Time.deltaTime;
                return FB.IsLoggedIn && sec < WAIT_SECOND_FOR_LOGOUT_FACEBOOK;
            });
            SceneLoader.Instance.HideHTTPConnectionModal(false);
            // On timeout the callback is skipped, and with it the result dialog and Initialize. A
            // separate unlink-failure dialog appears, even though the token was already cleared.
            if (sec > WAIT_SECOND_FOR_LOGOUT_FACEBOOK)
            {
                WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "Facebookとのアカウント連携解除処理に失敗しました。", null, "閉じる"), true);
            }
            else
            {
                callback();
            }
        }

        public void OnClickCloseButton()
        {
            AnimationClose(null);
        }

        /// <summary>
        /// Besides the base cleanup, the window's GameObject is destroyed, so each opening needs a
        /// fresh instance.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
