/*
 * Handles account calls: login, debug login, transfer-code issue and account transfer, plus
 * linking and unlinking external accounts by token. Login is the entry point. It makes sure a
 * device uuid exists, posts identity data with the app version, and stores the server config and
 * the uuid the server returns. On failure it closes every window and offers a modal that sends the
 * player back to the tap-start scene. The remaining methods are thin posts to the host in
 * ServerConfig.
 */
using System;
using Jalriren.Core;
using UnityEngine;
using Jalriren.SceneController;
using LitJson;

namespace Jalriren.Proxy
{
    public class UserProxy : BaseProxy
    {
        public UserProxy() : base() {}

        public void Login(Action callback = null, Action errorCallback = null)
        {
            var loginId = SavableSingleton<LoginID>.Instance;

            Debug.Log("-----------login------------");

            // A uuid is created locally only on first launch; it is not saved here, only after the
            // server confirms it below.
            if (string.IsNullOrEmpty(loginId.uuid))
            {
                loginId.uuid = Guid.NewGuid().ToString();
            }

            var loginJson = new JsonData();
            loginJson["facebook_token"] = loginId.facebookToken;
            loginJson["advertising_id"] = Core.App.Instance.advertisingId;
            loginJson["uuid"] = loginId.uuid;
            loginJson["twitter_token"] = loginId.twitterToken;
            loginJson["appsflyer_id"]  = AppsFlyer.getAppsFlyerId();

            VersionChecker checker = new VersionChecker();
            loginJson["version"] = checker.GetVersion().ToString();

            loader.PostJSON("/api/users/login", loginJson, (response) => {
                // The server config is set from the reply before the uuid is stored.
                App.serverConfig.SetConfig(response);
                // The server's uuid overwrites the local one and is persisted, so the value the
                // server returns becomes the identity used on the next launch.
                loginId.uuid = (string)response["uuid"];
                loginId.Save();
                AppsFlyer.setCustomerUserID(loginId.uuid);

                if (callback != null) callback();
            }, (www) => {
                WindowManager.CloseAllWindow();

                // A transport error brings no API reply to read.
                var errorHead = string.IsNullOrEmpty(www.error) ? JsonMapper.ToObject(www.text)["response"]["head"] : null;

                // When the reply head carries a message, that server text is shown instead of the
                // generic failure dialog.
                if (errorHead != null && errorHead.Keys.Contains("message"))
                {
                    string message = (string)errorHead["message"];

                    WindowManager.OpenWithModal(ConfirmWindow.Build("確認", message, () =>
                    {
                        TapStartSceneController.Load(null);
                    }, "閉じる"), true);
                }
                else
                {
                    // Both branches offer only a way back to the tap-start scene, so a failed
                    // login never leaves the player on the current screen.
                    WindowManager.OpenWithModal(ConfirmWindow.Build("ログイン失敗", "ログインできませんでした。\nタイトル画面に戻ります。", () =>
                    {
                        TapStartSceneController.Load(null);
                    }, "閉じる"), true);
                }
                // errorCallback runs after the dialog is opened, not after the player closes it.
                if (errorCallback != null) errorCallback();

            }, false, App.serverConfig.apiHost);
        }

        //デバッグログイン用
        public void DebugLogin(int user_id, Action callback)
        {
            var loginJson = new JsonData();
            // The user id is sent as a string; no error handler is passed, so on failure the
            // callback is never called.
            loginJson["user_id"] = user_id.ToString();

            VersionChecker checker = new VersionChecker();
            loginJson["version"] = checker.GetVersion().ToString();

            loader.PostJSON("/api/users/debug_login", loginJson, (response) =>
            {
                App.serverConfig.SetConfig(response);

                if (callback != null) callback();

            }, null, false, App.serverConfig.apiHost);
        }

        public void GetTransferCode(Action<string,string> callback)
        {
            loader.GetJSON("/api/users/transfer_code.json", null, (json) => {
                // The reply's code and pass are passed to the callback in that order.
                callback((string)json["code"],(string)json["pass"]);
            });
        }

        public void Transfer(string code, string pass, string uuid, int osType, bool retryFlag, Action<JsonData> callback)
        {
            JsonData jsonData = new JsonData();
            jsonData["code"] = code;
            jsonData["password"] = pass;
            jsonData["uuid"] = uuid;
            jsonData["os_type"] = osType;
            jsonData["retry_flag"] = retryFlag;

            // The raw reply goes back to the caller unparsed; with no error handler, the callback
            // only runs on success.
            loader.PostJSON("/api/users/transfer.json", jsonData, (json) => {
                callback(json);
            }, null, false, ServerConfig.Instance.apiHost);
        }

        public void SetTwitterLink(string token, Action callback = null, Action errorCallback = null)
        {
            JsonData jsonData = new JsonData();
            jsonData["twitter_token"] = token;
            // The three link methods differ only in endpoint and token key; callbacks are optional
            // and checked for null.
            loader.PostJSON("/api/users/twitter_cooperation.json", jsonData, (json) => {
                if (callback != null) callback();
            }, (json) => {
                if (errorCallback!=null) errorCallback();
            }, false, Core.ServerConfig.Instance.apiHost);
        }

        public void SetFacebookLink(string token, Action callback = null, Action errorCallback = null)
        {
            JsonData jsonData = new JsonData();
            jsonData["facebook_token"] = token;
            loader.PostJSON("/api/users/facebook_cooperation.json", jsonData, (json) => {
                if (callback != null) callback();
            }, (json) => {
                if (errorCallback!=null) errorCallback();
            }, false, Core.ServerConfig.Instance.apiHost);
        }

        public void SetPsnLink(string token, Action callback = null, Action errorCallback = null)
        {
            JsonData jsonData = new JsonData();
            jsonData["psn_token"] = token;
            loader.PostJSON("/api/users/psn_cooperation.json", jsonData, (json) => {
                if (callback != null) callback();
            }, (json) => {
                if (errorCallback!=null) errorCallback();
            }, false, Core.ServerConfig.Instance.apiHost);
        }

        public void ResetTwitterLink(Action callback = null)
        {
            // Unlinking sends no body and reports only success.
            loader.PostJSON("/api/users/reset_twitter_cooperation", null, (json) => {
                if (callback!=null) callback();
            }, null, false, Core.ServerConfig.Instance.apiHost);
        }

        public void ResetFacebookLink(Action callback = null)
        {
            loader.PostJSON("/api/users/reset_facebook_cooperation", null, (json) => {
                if (callback!=null) callback();
            }, null, false, Core.ServerConfig.Instance.apiHost);
        }

        public void ResetPsnLink(Action callback = null)
        {
            loader.PostJSON("/api/users/reset_psn_cooperation.json", null, (json) => {
                if (callback!=null) callback();
            }, null, false, Core.ServerConfig.Instance.apiHost);
        }
    }
}
