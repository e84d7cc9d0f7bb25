using System;
using Jalriren.Core;

namespace Jalriren.SceneController
{
    /// <summary>
    /// 何もない中継シーン。今いるシーンを（同じシーンでも）最初から読み直す時に一度ここを通る。
    /// </summary>
    public class DummySceneController : SceneControllerBase
    {
        public const string SCENE_NAME = "Dummy";

        public override string sceneName
        {
            get { return SCENE_NAME; }
        }

        /// <summary>
        /// onBeforeEnter runs when the transit scene has loaded, before it is shown; onEnterComplete
        /// once it is shown, where the caller loads the scene it is going to.
        /// </summary>
        public static void Load(Action onBeforeEnter, Action onEnterComplete)
        {
            SceneLoader.Instance.LoadSceneAsync(SCENE_NAME, controller =>
            {
                if (onBeforeEnter != null)
                {
                    onBeforeEnter();
                }
                if (onEnterComplete != null)
                {
                    controller.onEnterComplete += onEnterComplete;
                }
            });
        }
    }
}
