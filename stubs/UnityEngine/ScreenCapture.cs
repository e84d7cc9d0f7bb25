// Stand-in of UnityEngine.ScreenCapture: nothing is rendered here, so a screenshot is a blank
// (empty) file, written like Unity does under Application.persistentDataPath for a relative name.
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            var path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            File.WriteAllBytes(path, new byte[0]);
        }
    }
}
