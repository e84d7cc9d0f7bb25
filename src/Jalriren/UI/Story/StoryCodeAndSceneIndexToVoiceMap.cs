/*
 * Looks up story voices in a static two-level map and turns voice names into asset bundle paths by
 * prefixing AssetBundlePaths.story_voice_path.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core.AssetBundle;

namespace Jalriren.UI.Story
{
    /// <summary>
    /// ストーリーのセリフにつくボイス。ストーリーコード → シーン番号（sceneVOs の添字） → ボイス名
    /// （AssetBundlePaths.story_voice_path の下）。ボイスの無いストーリーは載せない。
    /// </summary>
    public static class StoryCodeAndSceneIndexToVoiceMap
    {
        private static readonly Dictionary<int, Dictionary<int, string>> _map = new Dictionary<int, Dictionary<int, string>>();

        /// <summary>
        /// ストーリーで使うボイス全てのアセットバンドル名（シーン順）
        /// </summary>
        public static List<string> GetVoicePaths(int storyCode)
        {
            Dictionary<int, string> voices;
            if (!_map.TryGetValue(storyCode, out voices))
            {
                // A story without voices yields an empty list rather than null.
                return new List<string>();
            }
            // Dictionary order is not guaranteed, so the entries are sorted by scene index before
            // the prefix is added.
            return voices.OrderBy(pair => pair.Key).Select(pair => AssetBundlePaths.story_voice_path + pair.Value).ToList();
        }

        /// <summary>
        /// シーンのボイスのアセットバンドル名。無ければ null。
        /// </summary>
        public static string GetVoicePath(int storyCode, int sceneIndex)
        {
            Dictionary<int, string> voices;
            string voiceName;
            // Both the story code and the scene index must be present; a miss at either level
            // gives null.
            if (_map.TryGetValue(storyCode, out voices) && voices.TryGetValue(sceneIndex, out voiceName))
            {
                return AssetBundlePaths.story_voice_path + voiceName;
            }
            return null;
        }
    }
}
