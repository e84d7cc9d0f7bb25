/*
 * Drives every scene change in the app. It asks the outgoing scene controller to quit, caches or
 * destroys it, then loads the next scene either through Unity's SceneManager or by reactivating an
 * inactive child of the CachedScenes object. It then parents the new controller under the main or
 * fullscreen canvas content and calls Enter. A back stack of return actions keyed by scene name,
 * with dense indices, feeds the overlay's return button. Bundle names collected during a
 * transition are loaded into assetBundleNameToAssetMap, while per-asset requests poll that map
 * each frame through UniRx, with a cap on concurrent downloads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Linq;
using Jalriren.Core.AssetBundle;
using Jalriren.SceneController;
using AssetDownloader = Jalriren.SceneController.AssetDownloader;
using UniRx;
using UniRx.Triggers;
using Jalriren.Util;
using Jalriren.VO;
using Scenes.Shared;

namespace Jalriren.Core
{
    /// <summary>
    /// Expected to sit once in the App hierarchy under the name SceneLoader; the lazy properties
    /// below each find a child by a fixed name once and reuse the reference.
    /// </summary>
    public class SceneLoader : MonoBehaviour
    {
        public Materials materials;
        public UITextureAssets uiAssets;
#pragma warning disable 0649
        public TapEffectCanvas tapEffectCanvas;
#pragma warning restore 0649

        /// <summary>
        /// Filled lazily by Instance rather than in Awake.
        /// </summary>
        private static SceneLoader _instance;

        public static SceneLoader Instance
        {
            get
            {
                // The search through App's hierarchy runs only on first access; later calls return
                // the cached component.
                if (_instance == null)
                {
                    _instance = App.Instance.FindDeep("SceneLoader").GetComponent<SceneLoader>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Set to "Initialize" in Awake, then after each load to the active scene's name or the
        /// cached object's name. LoadSceneAsync compares requests against it to skip reloading the
        /// scene already shown.
        /// </summary>
        public string currentSceneName { get; private set; }
        /// <summary>
        /// Text shown in the connection modal for every modal transition started by LoadSceneAsync.
        /// </summary>
        private string _message = "now Loading";

        private Camera _menuCamera;
        private Camera menuCamera
        {
            get
            {
                return _menuCamera ?? (_menuCamera = this.FindDeep("MenuCamera").GetComponent<Camera>());
            }
        }

        private HTTPConnectionModal _httpConnectionModal;
        private HTTPConnectionModal httpConnectionModal
        {
            get
            {
                return _httpConnectionModal ?? (_httpConnectionModal = this.FindDeep("HTTPConnectionModal").GetComponent<HTTPConnectionModal>());
            }
        }

        /// <summary>
        /// Back stack: scene name to the action that returns to it. Index 1 is the oldest entry and
        /// Count is the newest, and SetOnClickReturnButtonAction runs the entry with the highest
        /// index.
        /// </summary>
        private Dictionary<string, ReturnAction> returnActionDic = new Dictionary<string, ReturnAction>();

        /// <summary>
        /// Pairs a back-stack position with the callback that navigates back. Index is mutable so
        /// that removals can renumber the entries above.
        /// </summary>
        class ReturnAction
        {
            public int index;
            public Action action;
            public ReturnAction(int index, Action action)
            {
                this.index = index;
                this.action = action;
            }
        }

        /// <summary>
        /// Parent of inactive scene objects kept between visits. IsCachedScene and
        /// LoadSceneFromCache look them up by GameObject name.
        /// </summary>
        private GameObject _cachedScenesGO;
        private GameObject cachedScenesGO
        {
            get
            {
                return _cachedScenesGO ?? (_cachedScenesGO = this.FindDeep("CachedScenes"));
            }
        }

        /// <summary>
        /// Appended by CacheScene and rebuilt from the CachedScenes children by ClearCachedScenes.
        /// </summary>
        private List<SceneControllerBase> _cachedSceneControllerList = new List<SceneControllerBase>();

        #region Canvas, Background

        private Canvas _mainCanvas;
        private Canvas mainCanvas
        {
            get
            {
                return _mainCanvas ?? (_mainCanvas = this.FindDeep("MainCanvas").GetComponent<Canvas>());
            }
        }

        private GameObject _mainContentGO;
        private GameObject mainContentGO
        {
            get
            {
                // Scenes with the Main display type are parented here by SetSceneFront.
                return _mainContentGO ?? (_mainContentGO = mainCanvas.FindDeep("MainContent"));
            }
        }

        private GameObject _mainOverlayGO;
        public GameObject mainOverlayGO
        {
            get
            {
                return _mainOverlayGO ?? (_mainOverlayGO = mainCanvas.FindDeep("MainOverlay"));
            }
        }

        private MainOverlayController _mainOverlay;
        public MainOverlayController mainOverlay
        {
            get
            {
                return _mainOverlay ?? (_mainOverlay = mainOverlayGO.GetComponent<MainOverlayController>());
            }
        }

        private Canvas _fullscreenCanvas;
        private Canvas fullscreenCanvas
        {
            get
            {
                return _fullscreenCanvas ?? (_fullscreenCanvas = this.FindDeep("FullscreenCanvas").GetComponent<Canvas>());
            }
        }

        private GameObject _fullscreenBackgroundImageGO;
        public GameObject fullscreenBackgroundImageGO
        {
            get
            {
                return _fullscreenBackgroundImageGO ?? (_fullscreenBackgroundImageGO = fullscreenCanvas.FindDeep("BackgroundImage"));
            }
        }

        private GameObject _fullscreenContentGO;
        private GameObject fullscreenContentGO
        {
            get
            {
                // Fullscreen and Title scenes are parented here by SetSceneFront.
                return _fullscreenContentGO ?? (_fullscreenContentGO = fullscreenCanvas.FindDeep("FullscreenContent"));
            }
        }

        private BlackOutInLayer _blackOutInLayer;
        public BlackOutInLayer blackOutInLayer
        {
            get
            {
                // Covers the screen during Battle teardown and around Fullscreen, Battle and Title
                // entry in LoadSceneAsync.
                return _blackOutInLayer ?? (_blackOutInLayer = this.FindDeep("BlackOutInLayer").GetComponent<BlackOutInLayer>());
            }
        }

        private GameObject _cutInLayerGO;
        public GameObject cutInLayerGO
        {
            get
            {
                return _cutInLayerGO ?? (_cutInLayerGO = this.FindDeep("CutInLayer"));
            }
        }

        private ChatWindow _chatWindow;
        public ChatWindow chatWindow
        {
            get
            {
                // Found under the overlay object, so the overlay must exist in the hierarchy for
                // this lookup to succeed.
                return _chatWindow ?? (_chatWindow = mainOverlayGO.FindDeep("ChatWindow").GetComponent<ChatWindow>());
            }
        }
        #endregion

        void Awake()
        {
            this.currentSceneName = "Initialize";
            // The handler only logs the active scene's name.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Looks for an object named after the scene: first in fullscreen content, then main
        /// content, then under a root object named Canvas. It returns the first SceneControllerBase
        /// on that object or its children. If no object has the name, it falls back to
        /// FindObjectOfType, which may return another scene's controller, or null when no active
        /// one exists.
        /// </summary>
        private SceneControllerBase GetCurrentControllerBySceneName(string sceneName)
        {
           GameObject currentSceneGO = fullscreenContentGO.FindDeep(sceneName);
           if(currentSceneGO == null)
           {
               currentSceneGO = mainContentGO.FindDeep(sceneName);
           }
           if(currentSceneGO == null)
           {
               // Covers scene objects that still sit under a root Canvas, such as one just loaded
               // and not yet moved by SetSceneFront.
               GameObject canvas = GameObject.Find("/Canvas");
               if(canvas != null)
               {
                   currentSceneGO = canvas.FindDeep(sceneName);
               }
           }
           if(currentSceneGO == null)
           {
               return FindObjectOfType<SceneControllerBase>();
           }
           return currentSceneGO.GetComponentInChildren<SceneControllerBase>();
        }

        /// <summary>
        /// Reparents the controller's object under the content area for its display type. Passing
        /// false keeps its local layout rather than its world position. Battle scenes stay where
        /// the scene load put them.
        /// </summary>
        private void SetSceneFront(SceneControllerBase controller)
        {
            if(controller == null)
            {
                return;
            }

            switch (controller.displayType)
            {
                case SceneControllerBase.DisplayType.Main:
                    controller.gameObject.transform.SetParent(mainContentGO.transform, false);
                    break;
                case SceneControllerBase.DisplayType.Fullscreen:
                case SceneControllerBase.DisplayType.Title:
                    controller.gameObject.transform.SetParent(fullscreenContentGO.transform, false);
                    break;
                case SceneControllerBase.DisplayType.Battle:
                    break;
                default:
                    Debug.unityLogger.LogError("Error", "out of range, unknown SceneControllerBase.DisplayType");
                    break;
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            Utils.LogWarning("Scene '" + SceneManager.GetActiveScene().name + "' was loaded.");
        }

        /// <summary>
        /// Loads the scene with the single-argument SceneManager call, which replaces the open
        /// scenes. It then resolves the controller, sets its canvas alpha for its display type, and
        /// activates it. Next it runs the asset callback and waits for LoadAssetBundlesAsync, and
        /// only then calls the final callback.
        /// </summary>
        IEnumerator LoadSceneAsyncInternal(string sceneName, Action<SceneControllerBase> assetBundleLoadCallback, Action<SceneControllerBase> callback)
        {
            // Only logs; the load still goes ahead when a cached object has the same name.
            if(IsCachedScene(sceneName))
            {
                Debug.unityLogger.LogError("Error", "CACHED SCENE!!");
            }
            AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);

            yield return async;
            // Stores the name of whatever scene Unity made active, not the requested name.
            this.currentSceneName = SceneManager.GetActiveScene().name;
            var newController = GetCurrentControllerBySceneName(this.currentSceneName);

            InitRootCanvasGroup(newController);
            newController.gameObject.SetActive(true);
            // Callers add names to loadAssetBundleNameList inside this callback, so
            // LoadAssetBundlesAsync must run after it. Without a callback, no bundle load happens
            // on this path.
            if (assetBundleLoadCallback != null)
            {
                assetBundleLoadCallback(newController);

                yield return StartCoroutine(LoadAssetBundlesAsync());

            }
            if (callback != null)
            {
                callback(newController);
            }
        }

        /// <summary>
        /// Reactivates a scene kept under CachedScenes instead of loading it, with the same
        /// callback order as LoadSceneAsyncInternal.
        /// </summary>
        IEnumerator LoadSceneFromCache(string sceneName, Action<SceneControllerBase> assetBundleLoadCallback, Action<SceneControllerBase> callback)
        {
            if(!IsCachedScene(sceneName))
            {
                Debug.unityLogger.LogError("Error", "NOT CACHED SCENE!!");
                yield break;
            }
            this.currentSceneName = sceneName;
            SceneControllerBase newController = null;
            // The loop keeps scanning after a match, so if two children share the name the last
            // one wins.
            foreach(Transform t in cachedScenesGO.transform)
            {
                if(t.gameObject.name == sceneName)
                {
                    newController = t.GetComponent<SceneControllerBase>();
                }
            }

            InitRootCanvasGroup(newController);
            newController.gameObject.SetActive(true);
            if (assetBundleLoadCallback != null)
            {
                assetBundleLoadCallback(newController);
                yield return StartCoroutine(LoadAssetBundlesAsync());
            }
            if (callback != null)
            {
                callback(newController);
            }
        }

        /// <summary>
        /// Main and Title scenes start with alpha 0. For Title, LoadSceneAsync sets alpha back to 1
        /// right after Enter. Fullscreen and Battle keep their alpha.
        /// </summary>
        private void InitRootCanvasGroup(SceneControllerBase newController)
        {
            switch (newController.displayType)
            {
                case SceneControllerBase.DisplayType.Main:
                case SceneControllerBase.DisplayType.Title:
                    newController.rootCanvasGroup.alpha = 0f;
                    break;
                case SceneControllerBase.DisplayType.Fullscreen:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Scene generate(rawdata and asset data update) and set front
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        /// <param name="assetBundleLoadCallback">Asset bundle load callback.</param>
        /// <param name="beforeEnterCallback">Before enter callback.</param>
        void LoadSceneFromCacheOrNew(string sceneName, Action<SceneControllerBase> assetBundleLoadCallback, Action<SceneControllerBase> beforeEnterCallback)
        {
            // The choice depends only on whether a CachedScenes child has this name; both paths
            // call the two callbacks in the same order.
            if (!IsCachedScene(sceneName))
            {
                StartCoroutine(LoadSceneAsyncInternal(sceneName, assetBundleLoadCallback, beforeEnterCallback));
            }
            else
            {
                StartCoroutine(LoadSceneFromCache(sceneName, assetBundleLoadCallback, beforeEnterCallback));
            }
        }

        /// <summary>
        /// Deactivates the controller's object and moves it under CachedScenes, so a later
        /// LoadSceneFromCacheOrNew finds it by name.
        /// </summary>
        private void CacheScene(SceneControllerBase controller)
        {
            var currentSceneGO = controller.gameObject;
            currentSceneGO.SetActive(false);
            currentSceneGO.transform.SetParent(cachedScenesGO.transform);
            _cachedSceneControllerList.Add(controller);
        }

        public void ClearCachedScenes()
        {
            // Rebuilds the list from whatever objects are currently under CachedScenes; the cached
            // objects themselves stay in place.
            List<SceneControllerBase> drivedList = new List<SceneControllerBase>();
            foreach (Transform childTrans in cachedScenesGO.transform)
            {
                SceneControllerBase controller = childTrans.gameObject.GetComponent<SceneControllerBase>();
                drivedList.Add(controller);
            }
            _cachedSceneControllerList = drivedList;
        }

        /// <summary>
        /// Checks the cached scene by name
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        private bool IsCachedScene(string sceneName)
        {
            // Matches on GameObject name, so a cached object must keep its scene's name to be
            // found.
            foreach (Transform childTrans in cachedScenesGO.transform)
            {
                if (childTrans.gameObject.name == sceneName)
                {
                    return true;
                }
            }
            return false;
        }

        public void ShowHTTPConnectionModal(string text = " 通信中", bool isImageShow = true, TipsVO tipsVO = null)
        {
            // By default shows an image and no tips.
            httpConnectionModal.Show(text, isImageShow, tipsVO);
        }

        public void HideHTTPConnectionModal(bool wait = false)
        {
            httpConnectionModal.Hide(wait);
        }

        public void DisableAllBackground()
        {
            // Both the overlay and the background stay hidden until something reactivates them,
            // for example EnterOverlay, or the Fullscreen, Battle and Title branches of
            // LoadSceneAsync for the background.
            fullscreenBackgroundImageGO.SetActive(false);
            mainOverlayGO.SetActive(false);
        }
            
        /// <summary>
        /// Push current scene to CachedScenes, Load new scene, Set new scene front.
        /// </summary>
        /// <param name="newSceneName">New scene name.</param>
        /// <param name="assetBundleLoadCallback">Asset bundle load callback.</param>
        /// <param name="beforeEnterCallback">Before enter callback.</param>
        /// <param name="modal">If set to <c>true</c> modal.</param>
        /// <param name="showTips">If set to <c>true</c> show tips.</param>
        public void LoadSceneAsync(string newSceneName, Action<SceneControllerBase> assetBundleLoadCallback, Action<SceneControllerBase> beforeEnterCallback, bool modal = true, bool showTips = false, bool force = false)
        {
            // Runs before any early return, so even a call that changes no scene leaves the menu
            // camera enabled.
            menuCamera.enabled = true;
            menuCamera.gameObject.SetActive(true);

            // "Initialize" is the placeholder name set in Awake and is never loaded as a scene.
            if(newSceneName == "Initialize")
            {
                return;
            }

            // A request for the scene already shown only closes open screens. TapStart is exempt
            // from this check, and force skips it.
            if(!force && this.currentSceneName != "TapStart" && newSceneName == this.currentSceneName)
            {
                ScreenManager.CloseAllScreen();
                return;
            }
            if (modal)
            {
                // An empty path means no tip image is pending. A non-empty path already in the
                // asset map means the image is loaded and can be shown as a tip.
                var imageFileName = App.core.tips.downloadImagePath;

                if (showTips)
                {
                    //すでにTIPS画像のダウンロード待ちの場合
                    if (imageFileName != string.Empty && assetBundleNameToAssetMap.Keys.Contains(imageFileName))
                    {
                        var vo = App.core.tips.GetImageTipsVO();
                        this.ShowHTTPConnectionModal(_message, true, vo);
                    }
                    else
                    {
                        this.ShowHTTPConnectionModal(_message, true, App.core.tips.Pick());
                    }
                }
                else
                {
                    this.ShowHTTPConnectionModal(_message, true, null);
                }
            }

            // The outgoing controller. The rest of the method dereferences it, so the current
            // scene name must resolve to a controller.
            var currentController = GetCurrentControllerBySceneName(this.currentSceneName);

            //ReturnPositionAction
            Action returnAction = null;
            // A transition started from the return button pushes nothing, so going back does not
            // add the scene being left to the stack.
            if (!isClickReturn)
            {
                returnAction = currentController.returnThisScene;
            }
            // Entries for the destination and the outgoing scene are removed first, renumbering
            // the rest. Example: with A=1, B=2, C=3, moving from C to A removes A (B=1, C=2), then
            // C (B=1), and C is then pushed as 2.
            if (returnActionDic.Keys.Contains(newSceneName))
            {
                RemoveReturnAction(newSceneName);
            }
            if(returnActionDic.Keys.Contains(currentController.name))
            {
                RemoveReturnAction(currentController.name);
            }
            if (returnAction != null)
            {
                if (returnActionDic.Keys.Contains(currentController.name))
                {
                    int tmpIndex = returnActionDic[currentController.name].index;
                    returnActionDic.Where(a => a.Value.index > tmpIndex)
                        .ForEach(entry => entry.Value.index--);
                    returnActionDic[currentController.name].index = returnActionDic.Count;
                }
                else
                {
                    // New entries go on top with index Count+1, keeping the indices a dense
                    // 1..Count.
                    var returnActionInfo = new ReturnAction(returnActionDic.Count + 1, returnAction);
                    returnActionDic.Add(currentController.name, returnActionInfo); 
                }
            }
            // Reset here so only the transition right after a return click is treated as one.
            isClickReturn = false;

            //Load
            currentController.onQuitComplete += () =>
            {
                currentController.gameObject.SetActive(false);

                // Unloads every bundle loaded for the outgoing scene and clears the name list and
                // asset map, so the next scene's asset callback starts from an empty list.
                DisposeCachedAsset();
                switch (currentController.displayType)
                {
                    case SceneControllerBase.DisplayType.Main:
                    case SceneControllerBase.DisplayType.Fullscreen:
                    case SceneControllerBase.DisplayType.Title:
                        // Scenes flagged isTransitionCache are kept inactive under CachedScenes
                        // for reuse; the others are destroyed and a garbage collection is forced.
                        if (currentController.isTransitionCache)
                        {
                            currentController.transform.SetParent(cachedScenesGO.transform, false);
                        }
                        else
                        {
                            GameObject.Destroy(currentController.gameObject);
                            System.GC.Collect();
                        }
                        break;
                    case SceneControllerBase.DisplayType.Battle:
                        // Battle scenes are covered at once, then destroyed, followed by a forced
                        // collection and Resources.UnloadUnusedAssets.
                        blackOutInLayer.gameObject.SetActive(true);
                        blackOutInLayer.BlackOutNowait();
                        GameObject.Destroy(currentController.gameObject);
                        float timestamp = Time.realtimeSinceStartup;
                        Debug.unityLogger.LogWarning("SceneLoader", "GC.Collect:" + (Time.realtimeSinceStartup - timestamp));
                        System.GC.Collect();
                        Resources.UnloadUnusedAssets();
                        break;
                    default:
                        Debug.unityLogger.LogError("Error", "out of range, unknown SceneControllerBase.DisplayType");
                        break;
                }
                // Hidden until a Fullscreen, Battle or Title scene turns it back on inside its
                // black-out callback.
                fullscreenBackgroundImageGO.SetActive(false);
                LoadSceneFromCacheOrNew(
                    newSceneName,
                    newController =>
                    {
                        // Runs after the new controller is active and before bundles load. Names
                        // added to loadAssetBundleNameList here are fetched by
                        // LoadAssetBundlesAsync right after this callback returns.
                        if (assetBundleLoadCallback != null)
                        {
                            assetBundleLoadCallback(newController);

                            // Only Fullscreen scenes are covered right away, and only when the
                            // caller passed an asset callback.
                            if (newController.displayType == SceneControllerBase.DisplayType.Fullscreen)
                            {
                                blackOutInLayer.gameObject.SetActive(true);
                                blackOutInLayer.BlackOutNowait();
                            }
                        }
                        // Queues the next tip image, if any, with the scene's bundles, so it can
                        // be in the asset map when the next modal checks for it.
                        var imagepath = App.core.tips.NextDownloadImagePath();
                        if(imagepath != string.Empty)
                        {
                            loadAssetBundleNameList.Add(imagepath);
                        }
                        // The chat window is closed on every scene change.
                        chatWindow.OnClickCloseButton();
                    },
                    newController =>
                    {
                        // The garden acts as the root: entering it empties the back stack, so a
                        // back press from the garden never goes to an older scene. A title has
                        // nothing to go back to, so entering it empties the stack as well.
                        if (newController.displayType == SceneControllerBase.DisplayType.Title)
                        {
                            returnActionDic.Clear();
                        }
                        // currentSceneName already holds the new scene's name here, because both
                        // load paths set it before calling this callback.
                        if (currentSceneName == nameof(SceneNameConfig.Garden))
                        {
                            returnActionDic.Clear();
                            mainOverlay.ShowContentListButtons();
                        }
                        else
                        {
                            mainOverlay.HideContentListButtons();
                        }

                        // Rebuilds the return button from the updated back stack, with no
                        // screen-specific action.
                        SetOnClickReturnButtonAction(null);

                        if (beforeEnterCallback != null)
                        {
                            beforeEnterCallback(newController);
                        }

                        // Main scenes are placed and entered at once. Fullscreen and Battle are
                        // placed and entered only inside BlackOut's completion. Title is entered
                        // first, then blacked out, with the modal hidden afterwards.
                        switch (newController.displayType)
                        {
                            case SceneControllerBase.DisplayType.Main:
                                SetSceneFront(newController);
                                if (newController.isHideWhenSceneLoaded)
                                {
                                    HideHTTPConnectionModal();
                                }
                                newController.Enter();
                                break;
                            case SceneControllerBase.DisplayType.Fullscreen:
                            case SceneControllerBase.DisplayType.Battle:
                                blackOutInLayer.BlackOut(() =>
                                    {
                                        HideHTTPConnectionModal();
                                        fullscreenBackgroundImageGO.SetActive(true);
                                        SetSceneFront(newController);
                                        newController.Enter();
                                        return;
                                    });
                                break;
                            case SceneControllerBase.DisplayType.Title:
                                SetSceneFront(newController);
                                newController.Enter();
                                newController.rootCanvasGroup.alpha = 1.0f;
                                blackOutInLayer.BlackOut(() =>
                                    {
                                        HideHTTPConnectionModal();
                                        fullscreenBackgroundImageGO.SetActive(true);
                                        return;
                                    });
                                break;
                        }

                        // Drops the outgoing controller's callbacks and the captured reference
                        // once the new scene is under way.
                        currentController.ClearCallbacks();
                        currentController = null;
                    }
                );
            };
            // Starts the outgoing scene's quit; the onQuitComplete handler above continues the
            // transition.
            currentController.Quit();
        }

        /// <summary>
        /// Loads the scene async.
        /// </summary>
        /// <param name="newSceneName">New scene name.</param>
        /// <param name="beforeEnterCallback">Before enter callback.</param>
        /// <param name="showTips">If set to <c>true</c> show tips.</param>
        public void LoadSceneAsync(string newSceneName, Action<SceneControllerBase> beforeEnterCallback, bool showTips = false)
        {
            // Passes no asset callback. The full overload still wraps it in its own callback, so
            // bundle loading and tip-image queuing still happen.
            this.LoadSceneAsync(newSceneName, null, beforeEnterCallback, modal: true, showTips: showTips, force: false);
        }

        /// <summary>
        /// Loads the scene async.
        /// </summary>
        /// <param name="newSceneName">New scene name.</param>
        /// <param name="showTips">If set to <c>true</c> show tips.</param>
        public void LoadSceneAsync(string newSceneName, bool showTips = false)
        {
            // Passes neither callback; the transition still runs the full overload's own asset and
            // enter steps.
            this.LoadSceneAsync(newSceneName, null, null, modal: true, showTips: showTips, force: false);
        }

        public void EnterOverlay(bool noTime = false)
        {
            // Both overlay methods reactivate the overlay object before calling its controller, so
            // they work after DisableAllBackground has hidden it.
            mainOverlayGO.SetActive(true);
            mainOverlayGO.GetComponent<MainOverlayController>().Enter(noTime);
        }

        public void QuitOverlay(bool noTime = false)
        {
            mainOverlayGO.SetActive(true);
            mainOverlayGO.GetComponent<MainOverlayController>().Quit(noTime);
        }

        public void SetSupportUnitFaceIconInOverlay()
        {
            mainOverlayGO.GetComponent<MainOverlayController>().SetSupportUnitFaceIconAsync();
        }

        /// <summary>
        /// Returns null when the name is missing or the stored asset is not a T.
        /// </summary>
        public T FindAsset<T>(string a_name) where T : UnityEngine.Object
        {
            UnityEngine.Object target;
            assetBundleNameToAssetMap.TryGetValue(a_name, out target);
            return (target != null) ? target as T : null;
        }

        /// <summary>
        /// Set by the return button handler; LoadSceneAsync reads it, then clears it after updating
        /// the back stack.
        /// </summary>
        private bool isClickReturn = false;

        /// <summary>
        /// Takes a scene out of the back stack; the entries above it move down by one, so the
        /// indices stay a dense 1..Count sequence.
        /// </summary>
        private void RemoveReturnAction(string sceneName)
        {
            int removedIndex = returnActionDic[sceneName].index;
            returnActionDic.Remove(sceneName);
            returnActionDic.Where(a => a.Value.index > removedIndex)
                .ForEach(entry => entry.Value.index--);
        }

        /// <summary>
        /// Bundle names gathered for the scene being loaded. LoadAssetBundlesAsync removes
        /// duplicates from it, and DisposeCachedAsset clears it.
        /// </summary>
        public List<string> loadAssetBundleNameList = new List<string>();

        /// <summary>
        /// Loaded assets keyed by bundle name. Per-asset waits poll this map each frame to learn
        /// that a load finished.
        /// </summary>
        public Dictionary<string, UnityEngine.Object> assetBundleNameToAssetMap = new Dictionary<string, UnityEngine.Object>();

        /// <summary>
        /// Removes duplicate names, lets AssetDownloader split the list into groups, and loads the
        /// groups one after another into the shared map. It then hides the connection modal.
        /// </summary>
        public IEnumerator LoadAssetBundlesAsync()
        {
            loadAssetBundleNameList = loadAssetBundleNameList.Distinct().ToList();
            var assetNames = AssetDownloader.DivideAssetNameList(loadAssetBundleNameList);
            foreach (var names in assetNames)
            {
                yield return AssetDownloader.LoadAssetBundlesAsyncInternal(names, assetBundleNameToAssetMap);
            }
            Instance.HideHTTPConnectionModal();
        }

        /// <summary>
        /// Compared with "&gt;" in WaitAndLoadBundleAsync. With a value of 1, a waiter starts once
        /// at most one other load is running, so up to two run at a time.
        /// </summary>
        private int MAX_PARALLEL_LOAD_NUM = 1;
        /// <summary>
        /// Names downloading now; CancelLoadingAsset clears this list along with the two
        /// dictionaries below.
        /// </summary>
        private List<string> _currentWaitLoadEndNames = new List<string>();
        private Dictionary<string, IDisposable> _currentLoadingSubscription = new Dictionary<string, IDisposable>();
        private Dictionary<string, IEnumerator> _currentLoadWaitIEnumerator = new Dictionary<string, IEnumerator>();

        /// <summary>
        /// Starts one LoadAssetBundleAsync per name and calls OnAllAssetLoadEnd when the completion
        /// count reaches names.Count. Duplicate names each count but store one entry; for example,
        /// [a, a, b] gives three completions and a map of two. An empty list calls back at once.
        /// Names already loaded complete synchronously and add a null to the returned list.
        /// </summary>
        public List<IDisposable> LoadAssetBundlesAsync(List<string> names, Action<Dictionary<string, UnityEngine.Object>> OnAllAssetLoadEnd)
        {
            var loadedAsset = new Dictionary<string, UnityEngine.Object>();
            var loadSubscriptionList = new List<IDisposable>();
            if (names.Count > 0)
            {
                var loadedCount = 0;
                for (var i = 0; i < names.Count; i++)
                {
                    string loadName = names[i];
                    var subscription = LoadAssetBundleAsync(loadName,   
                                                            asset =>
                                                            {
                                                                if (!loadedAsset.Keys.Contains(loadName))
                                                                {
                                                                    loadedAsset.Add(loadName, asset);
                                                                }
                                                                loadedCount++;
                                                                if (loadedCount == names.Count)
                                                                {
                                                                    OnAllAssetLoadEnd(loadedAsset);
                                                                }
                                                            });
                    loadSubscriptionList.Add(subscription);
                }
            }
            else
            {
                OnAllAssetLoadEnd(loadedAsset);
            }
            return loadSubscriptionList;
        }

        /// <summary>
        /// If the name is already in the map, it calls back at once and returns null. Otherwise it
        /// starts a waiter coroutine unless AssetBundleManager reports the name downloading, then
        /// subscribes to the per-frame Update stream and acts on the first frame where the map
        /// holds the name.
        /// </summary>
        public IDisposable LoadAssetBundleAsync(string name, Action<UnityEngine.Object> OnLoadEnd)
        {
            IDisposable loadWaitSubscrption = null;
            if (assetBundleNameToAssetMap.ContainsKey(name))
            {
                if(OnLoadEnd != null)
                {
                    OnLoadEnd(assetBundleNameToAssetMap[name]);
                }
            }
            else
            {
                //ダウンロードがきていない場合
                if (!AssetBundleManager.IsDownloading(name))
                {
                    var waiter = WaitAndLoadBundleAsync(name);
                    StartCoroutine(waiter);
                    // Only the first waiter per name is recorded, so CancelLoadingAsset can stop
                    // only that one.
                    if (!_currentLoadWaitIEnumerator.Keys.Contains(name))
                    {
                        _currentLoadWaitIEnumerator.Add(name, waiter);
                    }
                }

                loadWaitSubscrption = this.UpdateAsObservable().Where( _ => {return Instance.assetBundleNameToAssetMap.ContainsKey(name);}).Take(1).Subscribe(
                    _ =>
                    {
                        if(OnLoadEnd != null)
                        {
                            OnLoadEnd(assetBundleNameToAssetMap[name]);
                        }
                        loadWaitSubscrption.Dispose();
                        loadWaitSubscrption = null;

                        // Removing the finished subscription keeps CancelLoadingAsset from
                        // disposing it a second time.
                        if (_currentLoadingSubscription.Keys.Contains(name))
                        {
                            _currentLoadingSubscription.Remove(name);
                        }

                    });
                // Only the first subscription per name is tracked; later callers for the same name
                // still get their own subscription back.
                if (!_currentLoadingSubscription.Keys.Contains(name))
                {
                    _currentLoadingSubscription.Add(name, loadWaitSubscrption);
                }
            }

            return loadWaitSubscrption;
        }

        /// <summary>
        /// Waits for a download slot, then rechecks whether the bundle arrived or another download
        /// began meanwhile. Otherwise it loads the bundle as a one-item list and frees its slot and
        /// waiter entry.
        /// </summary>
        private IEnumerator WaitAndLoadBundleAsync(string name)
        {
            var waitInfo = new List<string>() { name };

            //1つずつしか非同期に通信してデータ取ってこないとボトルネックになるので同時にダウンロード数を制限する
            while (_currentWaitLoadEndNames.Count > MAX_PARALLEL_LOAD_NUM)
            {
                yield return null;
            }

            // The wait above can last several frames, so the state checked in LoadAssetBundleAsync
            // may have changed.
            if (assetBundleNameToAssetMap.Keys.Contains(name) || AssetBundleManager.IsDownloading(name))
            {
                yield break;
            }

            _currentWaitLoadEndNames.Add(name);
            yield return AssetDownloader.LoadAssetBundlesAsyncInternal(waitInfo, assetBundleNameToAssetMap);
            if (_currentWaitLoadEndNames.Contains(name))
            {
                _currentWaitLoadEndNames.Remove(name);       
            }

            if (_currentLoadWaitIEnumerator.Keys.Contains(name))
            {
                _currentLoadWaitIEnumerator.Remove(name);
            }
        }

        public void CancelLoadingAsset()
        {  
            // Stops all tracked waits and downloads; assets already in the map stay there.
            _currentWaitLoadEndNames.Clear();
            _currentLoadingSubscription.ForEach(sub => sub.Value.Dispose());
            _currentLoadingSubscription.Clear();

            _currentLoadWaitIEnumerator.ForEach(enu => StopCoroutine(enu.Value));
            _currentLoadWaitIEnumerator.Clear();
        }

        /// <summary>
        /// A given action, or any open screen, goes straight to the overlay. Otherwise the button
        /// is enabled when the current scene allows returning or the back stack has entries.
        /// Pressing it runs the highest-index action, or loads the garden when the stack is empty.
        /// </summary>
        public void SetOnClickReturnButtonAction(Action screenBackAction)
        {
            if(screenBackAction != null || ScreenManager.isOpenAnyScreen)
            {
                this.mainOverlay.SetOnClickReturnButton(screenBackAction);
            }
            else
            {
                var currentControllerScript = GetCurrentControllerBySceneName(this.currentSceneName);
                if ((currentControllerScript != null && currentControllerScript.ableToReturnButton) || returnActionDic.Count > 0)
                {
                    // The order is taken when the button is set, so later changes to the stack are
                    // seen only after this method runs again.
                    var returnActions = returnActionDic.Values.OrderByDescending(returnAction => returnAction.index).ToList();
                    this.mainOverlay.SetOnClickReturnButton(
                        () =>
                        {
                            isClickReturn = true;
                            if (returnActions.Count > 0)
                            {
                                returnActions[0].action();
                            }
                            else
                            {
                                GardenSceneController.LoadMyGarden(false, false, false);
                            }
                        });
                }
                else
                {
                    this.mainOverlay.SetOnClickReturnButton(null);
                }
            }
        }

        public void EnableTapEffect()
        {
            // The canvas is optional; both tap-effect methods do nothing when it is unassigned.
            if(tapEffectCanvas != null)
            {
                tapEffectCanvas.enableEffect = true;
            }
        }

        public void DisableTapEffect()
        {
            if(tapEffectCanvas != null)
            {
                tapEffectCanvas.enableEffect = false;
            }
        }

        private void DisposeCachedAsset()
        {
            // Unloads each bundle named in the map through AssetBundleManager, then clears both
            // the name list and the map.
            foreach (string bundleName in assetBundleNameToAssetMap.Keys)
            {
                Debug.Log(bundleName + " is UnLoaded");
                AssetBundleManager.UnloadAssetBundle(bundleName);
            }
            loadAssetBundleNameList.Clear();
            assetBundleNameToAssetMap.Clear();
        }

        public void ReleaseAssetBundleMemory()
        {
            // Pending loads are cancelled first so that no waiter adds to the map after it is
            // cleared; then Unity frees assets nothing references.
            CancelLoadingAsset();
            DisposeCachedAsset();
            Resources.UnloadUnusedAssets();
        }
    }
}
