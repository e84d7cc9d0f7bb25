// Stand-in of UnityEngine.SceneManagement: a scene load makes a blank root object named after
// the scene, holding the controller that the stand-in's scene table gives (see StandIn.Player).
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string _name;
        internal Scene(string name) { _name = name; }
        public string name { get { return _name; } }
    }

    public static class SceneManager
    {
        internal static Scene activeScene = new Scene("");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return activeScene; }

        /// <summary>The load happens at the start of the next frame, as an asynchronous load would.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            StandIn.Player.QueueSceneLoad(sceneName, op);
            return op;
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var handler = sceneLoaded;
            if (handler != null) handler(scene, mode);
        }
    }
}
