/*
 * Keeps the client alive across scenes and runs its startup: it sets up logging, the analytics and
 * advertising-id requests, then chains login and loading steps as RSG promises, where each step
 * receives the int the previous one resolved with. A login resolves only when the loader has a
 * client id; otherwise a PlayerNotFoundException reaches OnError, which starts the player-creation
 * flow: manifest, master data, then the PlayerCreate scene. Faye channels are opened last, and
 * once the client exists Update handles its messages every frame. Static accessors expose the
 * shared proxies, loaders and the AppCore state holder.
 */
using UnityEngine;

using System.Collections;

using System;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.LocalDebug;
using Jalriren.SceneController;
using Jalriren.VO;
using Jalriren.Util;
using Scenes.Shared;
using RSG;
using RSG.Utils;
using Jalriren.Battle;

namespace Jalriren.Core {
    /// <summary>
    /// Lives on a GameObject named App that survives scene loads; the static accessors below
    /// resolve through Instance or other singletons, so they can be used from any scene.
    /// </summary>
    public class App : MonoBehaviour
    {
        public const string APPLE_ID = "YOUR_APPLE_APP_ID";
        public const string BUNDLE_ID = "com.jalriren.hinemosu";
        public const string STORE_URL = "https://play.google.com/store/apps/details?id=com.jalriren.hinemosu";

        /// <summary>
        /// Set in the Inspector; GameMasters switches on it to load master data either from an
        /// asset bundle or from the server.
        /// </summary>
        [SerializeField]
        private LoadMasterMethod _loadMasterMethod;

        private static App _instance;
        private AppCore _core;
        private AppMain _main;
        
        [SerializeField]
        private GameObject cacheClearButton;

        [SerializeField]
        private GameObject loggerButton;

        [SerializeField]
        private GameObject debugLog;

        /// <summary>
        /// Becomes true in PlayerFayeStartUp right after the client is created; Update checks it so
        /// HandleMessage is only reached once a client exists.
        /// </summary>
        private bool _fayeProxyCreated = false;

        private string _advertisingId;

        /// <summary>
        /// Read only on the FromServer path: after the server masters arrive, later GameMasters
        /// calls resolve at once. FirstDownload sets it back to false so a cancelled download can
        /// be retried.
        /// </summary>
        private bool _isLoadedMasters;

        /// <summary>
        /// Static request flag that any code can raise; the next Update removes GoKit tweens with a
        /// null tag and lowers the flag again, so the cleanup runs once per request.
        /// </summary>
        public static bool refreshGoKit;

        public class PlayerNotFoundException : Exception { public PlayerNotFoundException(){}}

        public bool fayeProxyCreated {
            get { return _fayeProxyCreated; }
        }

        public string advertisingId {
            get { return _advertisingId; }
        }

        /// <summary>
        /// Both state holders are built here, so core and main exist as soon as the component is
        /// instantiated.
        /// </summary>
        private App() {
            _core = new AppCore();
            _main = new AppMain();
        }

        /// <summary>
        /// Lazily finds the scene object named App, or creates one if none exists. It caches the
        /// component and marks the object to survive scene loads; later calls return the cached
        /// instance.
        /// </summary>
        public static App Instance {
            get {
                if(_instance == null){
                    GameObject obj = GameObject.Find("App");
                    if(obj != null){
                        _instance = obj.GetComponent<App>();
                    } else {
                        obj = new GameObject("App");
                        _instance = obj.AddComponent<App>();
                    }
                    DontDestroyOnLoad(obj);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Server-based clock: parses the server time string and adds the seconds of real time
        /// elapsed since ServerConfig recorded realtimeSinceStartup. For example, a server time of
        /// 12:00:00 recorded at 100 s, read when realtimeSinceStartup is 130.5 s, gives 12:00:30.5.
        /// Without a config or a time string it falls back to device time.
        /// </summary>
        public static DateTime Now {
            get {
                if (ServerConfig.Instance == null || ServerConfig.Instance.time == null)
                {
                    return DateTime.Now;
                }
                else
                {
                    var dateTime = DateTime.Parse(ServerConfig.Instance.time);
                    var addMsec = Time.realtimeSinceStartup - ServerConfig.Instance.realtimeSinceStartup;
                    return dateTime.AddSeconds(addMsec);
                }
            }
        }

        public static AppProxy proxy {
            get { return AppProxy.Instance; }
        }

        public static AppCore core {
            get { return Instance._core; }
        }

        public static AppMain main {
            get { return Instance._main; }
        }

        public static AppLoader loader {
            get { return AppLoader.Instance; }
        }

        public static ServerConfig serverConfig {
            get { return ServerConfig.Instance; }
        }

        public static SceneLoader sceneLoader {
            get { return SceneLoader.Instance; }
        }

        /// <summary>
        /// Looks up the WebViewManager child by name on every access; nothing is cached.
        /// </summary>
        public static Shared.WebViewManager webView {
            get { return Instance.FindDeep("WebViewManager").GetComponent< Shared.WebViewManager>(); }
        }

        /// <summary>
        /// Start runs after Awake, so logging is already configured when the SDKs are set up; the
        /// screen is also kept from sleeping for the whole session.
        /// </summary>
        private void Start() {
            InitializeAppsFlyer();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            RateBoxManager.Instance.Initialize();
            RequestAdvertisingIdentifierAsync();
        }

        private void Awake()
        {
            // Logging is enabled only in debug builds, where the filter lets entries from Log
            // level through; other builds filter to errors.
            Debug.unityLogger.logEnabled = IsDevelopmentBuild;
            if (Debug.isDebugBuild)
            {
                Debug.unityLogger.filterLogType = LogType.Log;
            }
            else
            {
                Debug.unityLogger.filterLogType = LogType.Error;
            }
            

            DontDestroyOnLoad (this.gameObject);

            // The on-screen logger is initialized only in development builds, and the debugLog
            // object must be assigned in the Inspector for this lookup to work.
            if (IsDevelopmentBuild)
            {
                Jalriren.LocalDebug.Logger debugMonitor = debugLog.GetComponentInChildren<Jalriren.LocalDebug.Logger>();
                debugMonitor.Initialize();
            }
        }

        /// <summary>
        /// Per-frame pump: Faye messages are handled here on the main thread, any requested GoKit
        /// cleanup runs, and a three-finger tap toggles the debug log panel.
        /// </summary>
        private void Update()
        {
            if(_fayeProxyCreated){
                proxy.fayeProxy.HandleMessage();
            }
            if(refreshGoKit){
                Go.removeTweenWithTag(null);
                refreshGoKit = false;
            }
            if (IsDebugTouch()) {
                debugLog.SetActive(!debugLog.activeSelf);
            }
        }

        /// <summary>
        /// Unbinds the Google Play billing service when the app quits.
        /// </summary>
        void OnApplicationQuit()
        {
            Debug.unityLogger.Log("App.OnApplicationQuit");
            Prime31.GoogleIAB.unbindService();
        }

        /// <summary>
        /// Battle-testing variant of DebugLoginStart: masters are loaded after the player and
        /// units, and inventory is not loaded.
        /// </summary>
        public void BattleDebugLoginStart(int user_id, string host)
        {
            serverConfig.SetConfigFromDebugInput(host);
            DebugLogin(user_id)
                .Then(i => { return DownloadManifest(i); })
                .Then(i => { return LoadSelfPlayer(i); })
                .Then(i => { return LoadSelfUnits(i); })
                .Then(i => { return GameMasters(i); })
                
                .Then(i => { return PlayerFayeStartUp(i); })
                .Then(i => { return MatchingListFayeStartUp(i); })
                .Then(i => { return ChatFayeStartUp(i); })
                .Then(i => { return SystemFayeStartUp(i); });
        }

        /// <summary>
        /// Points the server config at the given host, then runs the steps strictly in order, each
        /// starting only after the previous promise resolves: login, manifest, masters, player,
        /// units, inventory, then the four Faye channels. onFinish runs after the system channel
        /// opens.
        /// </summary>
        public void DebugLoginStart(int user_id, string host, Action onFinish = null)
        {
            serverConfig.SetConfigFromDebugInput(host);
            DebugLogin(user_id)
                .Then(i => { return DownloadManifest(i); })
                .Then(i => { return GameMasters(i); })
                .Then(i => { return LoadSelfPlayer(i); })
                .Then(i => { return LoadSelfUnits(i); })
                .Then(i => { return LoadInventory(i); })

                .Then(i => { return PlayerFayeStartUp(i); })
                .Then(i => { return MatchingListFayeStartUp(i); })
                .Then(i => { return ChatFayeStartUp(i); })
                .Then(i => { return SystemFayeStartUp(i); })
                .Done(i =>
                {
                    if (onFinish != null) onFinish();
                });
        }

        /// <summary>
        /// Normal login without a user id. When onFinish is given, the modal's raycast flag is
        /// raised to block input; Done or Catch lowers it again. A rejection at any step skips the
        /// remaining steps and goes to OnError.
        /// </summary>
        public void UuidLoginStart(Action onFinish = null)
        {
            if (onFinish != null) CanvasModal.Instance.raycast = true;
            UuidLogin()
                .Then(i => { return DownloadManifest(i); })
                .Then(i => { return GameMasters(i); })
                .Then(i => { return LoadSelfPlayer(i); })
                .Then(i => { return LoadSelfUnits(i); })
                .Then(i => { return LoadInventory(i); })

                .Then(i => { return PlayerFayeStartUp(i); })
                .Then(i => { return MatchingListFayeStartUp(i); })
                .Then(i => { return ChatFayeStartUp(i); })
                .Then(i => { return SystemFayeStartUp(i); })
                .Done(i =>
                {
                    CanvasModal.Instance.raycast = false;
                    if (onFinish != null) onFinish();
                })
                .Catch(ex =>
                {
                    CanvasModal.Instance.raycast = false;
                    OnError(ex);
                });
        }

        /// <summary>
        /// Creates the Faye client before any channel is opened and sets the flag that lets Update
        /// start handling messages; the three channel steps that follow rely on this client.
        /// </summary>
        private Promise<int> PlayerFayeStartUp(int i)
        {
            proxy.fayeProxy.CreateClient();
            _fayeProxyCreated = true;
            return proxy.fayeProxy.OpenPlayerCh();
        }

        private Promise<int> MatchingListFayeStartUp(int i)
        {
            return proxy.fayeProxy.OpenMatchingListCh();
        }

        private Promise<int> ChatFayeStartUp(int i)
        {
            return proxy.fayeProxy.OpenChatCh();
        }

        private Promise<int> SystemFayeStartUp(int i)
        {
            return proxy.fayeProxy.OpenSystemCh();
        }

        /// <summary>
        /// Resolves through GameInit once the proxy reports success; no rejection path is attached
        /// here, so only GameInit can reject this promise.
        /// </summary>
        private Promise<int> DebugLogin(int user_id)
        {
            var promise = new Promise<int>();
            proxy.userProxy.DebugLogin(user_id, callback: delegate {
                Utils.Log ("ログイン 成功\n", Utils.LogLevel.INFO);
                GameInit(promise);
            });
            return promise;
        }

        /// <summary>
        /// Same shape as DebugLogin, but the proxy's error callback rejects the promise, so a
        /// failed login ends the UuidLoginStart chain in its Catch.
        /// </summary>
        private Promise<int> UuidLogin()
        {
            var promise = new Promise<int>();
            proxy.userProxy.Login(callback: delegate {
                Utils.Log ("ログイン 成功\n", Utils.LogLevel.INFO);
                GameInit(promise);
            }, errorCallback: delegate {
                promise.Reject(new Exception("ログイン 失敗"));
            });
            return promise;
        }

        /// <summary>
        /// Decides whether the logged-in account has a player: a non-null loader.client_id resolves
        /// with 1. Otherwise the promise is rejected with PlayerNotFoundException, which OnError
        /// turns into the player-creation flow.
        /// </summary>
        private void GameInit(Promise<int> promise)
        {
            if (loader.client_id != null)
            {
                Utils.Log ("ゲーム初期化 成功\n", Utils.LogLevel.INFO);
                promise.Resolve(1);
            } else
            {
                Utils.Log ("ゲーム初期化 失敗、プレイヤー未作成。\n", Utils.LogLevel.INFO);
                promise.Reject (new PlayerNotFoundException ());
            }
        }

        /// <summary>
        /// Passes the incoming value through unchanged, whereas the unit and inventory loaders
        /// below always resolve with 1.
        /// </summary>
        private Promise<int> LoadSelfPlayer(int i)
        {
            var promise = new Promise<int>();
            proxy.playerProxy.LoadSelf(callback: delegate {
                Utils.Log ("プレイヤー情報読み込み\n", Utils.LogLevel.INFO);
                promise.Resolve(i);
            });
            return promise;
        }

        private Promise<int> LoadSelfUnits(int i)
        {
            var promise = new Promise<int> ();
            proxy.unitProxy.LoadSelfUnits (callback: delegate {
                Utils.Log ("自ユニット情報読み込み\n", Utils.LogLevel.INFO);
                promise.Resolve (1);
            });

            return promise;
        }

        private Promise<int> LoadInventory(int i)
        {
            var promise = new Promise<int> ();
            proxy.inventoryProxy.LoadInventory (callback: delegate {
                Utils.Log ("所持アイテム情報読み込み\n", Utils.LogLevel.INFO);
                promise.Resolve (1);
            });

            return promise;
        }

        /// <summary>
        /// FromPrefab loads the asset bundle on every call. FromServer fetches from the server once
        /// and then resolves at once until FirstDownload clears _isLoadedMasters.
        /// </summary>
        private Promise<int> GameMasters(int i) {
            Utils.Log ("Load MasterVO...\n", Utils.LogLevel.INFO);

            var promise = new Promise<int>();

            switch (_loadMasterMethod)
            {
                case LoadMasterMethod.FromPrefab:
                    StartCoroutine(LoadMasterFromPrefab(
                        callback: delegate
                        {
                            promise.Resolve(i);
                        }
                    ));
                    break;
                case LoadMasterMethod.FromServer:
                    // Returning early here avoids a second server request once the masters have
                    // been loaded.
                    if (_isLoadedMasters == true)
                    {
                        promise.Resolve(i);
                        return promise;
                    }
                    proxy.gameProxy.Masters(callback: delegate {
                        promise.Resolve(i);
                        _isLoadedMasters = true;
                    });
                    break;
            }

            return promise;
        }

        /// <summary>
        /// Waits for the asynchronous bundle load, then installs the asset as the global MasterVO
        /// instance and initializes it before calling back, so the masters are ready for AppCore's
        /// accessors when GameMasters resolves.
        /// </summary>
        private IEnumerator LoadMasterFromPrefab(System.Action callback)
        {
            AssetBundleLoadAssetOperation operation =
                AssetBundleManager.LoadAssetAsync(
                    MasterVO.ASSET_BUNDLE_NAME,
                    MasterVO.ASSET_NAME,
                    2518893107u,
                    typeof(MasterVO));
            yield return StartCoroutine(operation);

            MasterVO masterVO = operation.GetAsset<MasterVO>();
            // When the asset is missing, an error is logged and the coroutine ends without calling
            // back.
            if (masterVO == null)
            {
                Debug.unityLogger.LogError("Error","[App.LoadMasterFromPrefab] masterVO == null");
                yield break;
            }
            MasterVO.Instance = masterVO;
            MasterVO.Instance.Initialize();
            Debug.Log("masterVO Update!");
            callback();
        }

        /// <summary>
        /// Wraps the manifest download coroutine in a promise that resolves with the incoming value
        /// once the download finishes.
        /// </summary>
        private Promise<int> DownloadManifest(int i)
        {
            Utils.Log ("Download manifest...\n", Utils.LogLevel.INFO);

            var promise = new Promise<int>();
            StartCoroutine(DownloadManifestOperation(callback: delegate
            {
                promise.Resolve(i);
            }));
            return promise;
        }

        /// <summary>
        /// The connection modal stays up for the whole download and is hidden before the callback,
        /// so the next chained step starts with it closed.
        /// </summary>
        private IEnumerator DownloadManifestOperation(Action callback)
        {
            // Manifest のダウンロード
            SceneLoader.Instance.ShowHTTPConnectionModal(" 通信中");
            AssetBundleDownloadOperation manifestOperation = AssetBundleManager.DownloadManifest();
            yield return StartCoroutine(manifestOperation);
            SceneLoader.Instance.HideHTTPConnectionModal();

            callback();
        }

        /// <summary>
        /// Only PlayerNotFoundException is acted on, by starting player creation against the
        /// current API host; any other exception ends here without further handling.
        /// </summary>
        private void OnError(Exception ex)
        {
            if (ex is PlayerNotFoundException) {
                Debug.LogWarning ("プレイヤー未作成のため新規登録フローに遷移");
                CreatePlayer (serverConfig.apiHost);
            }
        }

        /// <summary>
        /// Returns an already resolved promise that serves as the head of the CreatePlayer chain,
        /// after clearing the masters flag.
        /// </summary>
        public Promise<int> FirstDownload(){
            var promise = new Promise<int>();

            // ダウンロードのキャンセルを行った際にリトライ出来るように
            // falg を false に戻す
            _isLoadedMasters = false;
            promise.Resolve (1);

            return promise;
        }

        /// <summary>
        /// Runs the download part of startup without logging in: manifest, then masters, then the
        /// PlayerCreate scene. Input is blocked through the modal's raycast flag until the chain
        /// finishes or fails.
        /// </summary>
        public void CreatePlayer(string host)
        {
            // APIのアドレスを取得した後処理をする為の処理
            serverConfig.apiHost = host;

            CanvasModal.Instance.raycast = true;
            FirstDownload()
                .Then(i => { return DownloadManifest(i); })
                .Then(i => { return GameMasters(i); })
                .Done(i => {
                    CanvasModal.Instance.raycast = false;
                    GoCreatePlayerScene();
                })
                .Catch(ex => {
                    CanvasModal.Instance.raycast = false;
                    OnError(ex);
                });
        }

        private void GoCreatePlayerScene()
        {
            sceneLoader.LoadSceneAsync("PlayerCreate");
        }

        public void DisableMenuCamera()
        {
            var menuCam = this.FindDeep("MenuCamera");

            menuCam.SetActive(false);
        }

        /// <summary>
        /// Loads asset bundles through the download scene controller, then moves to the player's
        /// own garden.
        /// </summary>
        public void OnInitializeComplete() {
            AssetBundleDownloadSceneController.Load(callback: delegate {
                GoGardenScene();
            });
        }

        private void GoGardenScene() {
            GardenSceneController.LoadMyGarden(true);
        }

        public static string deviceModel
        {
            get
            {
                return SystemInfo.deviceModel;
            }
        }

        private string Version
        {
            get
            {
                return Application.version;
            }
        }

        /// <summary>
        /// Sets up the AppsFlyer SDK with the bundle id as the app id; called from Start.
        /// </summary>
        private void InitializeAppsFlyer()
        {
            AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID (App.BUNDLE_ID);
            AppsFlyer.init ("YOUR_APPSFLYER_DEV_KEY");
        }

        /// <summary>
        /// Stores the identifier only when the request reports no error and tracking is enabled;
        /// otherwise advertisingId keeps its null default.
        /// </summary>
        private void RequestAdvertisingIdentifierAsync()
        {
            Application.RequestAdvertisingIdentifierAsync(
                delegate(string advertisingIdentifier, bool trackingEnabled, string error)
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.unityLogger.LogError("RequestAdvertisingIdentifierAsync", error);
                        return;
                    }
                    if (!trackingEnabled)
                    {
                        Debug.unityLogger.LogWarning("RequestAdvertisingIdentifierAsync", "Traking is not enabled.");
                        return;
                    }
                    _advertisingId = advertisingIdentifier;
                }
            );
        }

        public enum LoadMasterMethod
        {
            FromPrefab = 0,
            FromServer = 1
        }

        public void DisableCacheClearButton()
        {
            // Both methods null-check their target, so they can be called when the Inspector field
            // was left unassigned.
            if (cacheClearButton != null)   cacheClearButton.SetActive(false);
        }

        public void DisableLoggerButton()
        {
            if (loggerButton != null) loggerButton.SetActive(false);
        }

        public bool IsDevelopmentBuild
        {
            get
            {
                return Debug.isDebugBuild;
            }
        }

        /// <summary>
        /// True only in a development build, on a frame with three or more touches where the first
        /// touch has just begun; Update uses it to toggle the debug log.
        /// </summary>
        private bool IsDebugTouch()
        {
            if (!IsDevelopmentBuild)
            {
                return false;
            }

            //３本指以上
            if (Input.touchCount < 3)
            {
                return false;
            }

            //任意の指だけ
            Touch t = Input.touches[0];
            if (t.phase != TouchPhase.Began) {
                return false;
            }

            return true;
        }
    }
}
