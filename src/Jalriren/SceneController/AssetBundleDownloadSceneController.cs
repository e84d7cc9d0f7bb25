/*
 * Gathers the distinct chip_path of every owned unit, asks for their total download size and shows
 * it, then loads all those bundles and finally runs the callback stored by Load. Load is the only
 * place that sets the callback, so entering the scene any other way loads the bundles but never
 * moves on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;

namespace Jalriren.SceneController
{
    /// <summary>
    /// ログインの後、ゲームに入る前に通るシーン（初回ダウンロード）。自分の式姫の絵をまとめて
    /// ダウンロードしてからゲームへ進む。
    /// </summary>
    public class AssetBundleDownloadSceneController : SceneControllerBase
    {
        public const string SCENE_NAME = "AssetBundleDownload";

        private Action _callback;

        [SerializeField] private Text _downloadSizeText;

        public override string sceneName
        {
            get { return SCENE_NAME; }
        }

        public override DisplayType displayType
        {
            get { return DisplayType.Title; }
        }

        /// <summary>
        /// callback runs once the scene is shown, to move on into the game.
        /// </summary>
        public static void Load(Action callback)
        {
            // The controller is cast to this class, so the loader must hand back this scene's
            // controller for SCENE_NAME.
            SceneLoader.Instance.LoadSceneAsync(SCENE_NAME, controller =>
            {
                ((AssetBundleDownloadSceneController)controller)._callback = callback;
            });
        }

        protected override void OnEnterCompleteLocal()
        {
            var names = new List<string>();
            foreach (var unitVO in App.core.unitVOs)
            {
                // Several units can share a chip path; removing duplicates keeps each bundle from
                // being requested twice.
                if (!names.Contains(unitVO.chip_path))
                {
                    names.Add(unitVO.chip_path);
                }
            }
            AssetBundleSizer.LoadDownloadSize(names, downloadSize =>
            {
                // Converts bytes to megabytes with one decimal, e.g. 5242880 becomes 5.0MB.
                _downloadSizeText.text = string.Format("ダウンロード中 {0:F1}MB", downloadSize / 1024f / 1024f);
                AssetBundleManager.Instance.LoadAssetsAsync(names.ToArray(), assets =>
                {
                    if (_callback != null)
                    {
                        _callback();
                    }
                }, true);
            });
        }
    }
}
