using System;
using Jalriren.Core;

namespace Jalriren.SceneController
{
    /// <summary>
    /// ログインの後、ゲームに入る前に通るシーン。表示し終えたらゲームへ進む。
    /// </summary>
    public class AssetBundleDownloadSceneController : SceneControllerBase
    {
        public const string SCENE_NAME = "AssetBundleDownload";

        private Action _callback;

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
            SceneLoader.Instance.LoadSceneAsync(SCENE_NAME, controller =>
            {
                ((AssetBundleDownloadSceneController)controller)._callback = callback;
            });
        }

        protected override void OnEnterCompleteLocal()
        {
            if (_callback != null)
            {
                _callback();
            }
        }
    }
}
