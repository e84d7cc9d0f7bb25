using System;
using Jalriren.Core;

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

        /// <summary>
        /// callback runs once the title scene has loaded, before it is shown.
        /// </summary>
        public static void Load(Action callback = null)
        {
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
