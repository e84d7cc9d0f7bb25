/*
 * Startup scene controller that hands off at once to TapStartSceneController.Load from Start,
 * using the Title display type while it is briefly shown.
 */
using Jalriren.Core;

namespace Jalriren.SceneController
{
    /// <summary>
    /// 起動シーン（Initialize）。App と SceneLoader が揃ったらタイトルへ進む。
    /// </summary>
    public class InitializeSceneController : SceneControllerBase
    {
        public const string SCENE_NAME = "Initialize";

        public override string sceneName
        {
            get { return SCENE_NAME; }
        }

        public override DisplayType displayType
        {
            get { return DisplayType.Title; }
        }

        void Start()
        {
            TapStartSceneController.Load();
        }
    }
}
