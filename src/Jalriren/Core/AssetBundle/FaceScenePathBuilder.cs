/*
 * Builds face-scene asset bundle paths for a list of scenes, in scene order, and writes each path
 * back onto its scene's 2D or non-2D path field. A speaker kind is remembered per position across
 * the loop, so a later scene with speaker_kind -1 reuses the last kind set at its position.
 */
using System.Collections.Generic;
using Jalriren.VO;

namespace Jalriren.Core.AssetBundle
{
	public class FaceScenePathBuilder
    {
        public static List<string> Run(List<SceneVO> sceneVOs, bool for2d = false)
        {
            var urls = new List<string>();

            Dictionary<int, int> speakerKinds = new Dictionary<int, int>();
            foreach (var sceneVO in sceneVOs)
            {
                // Skipped scenes neither add a path nor update the remembered speaker kind.
                if (sceneVO.position_kind == 0 || sceneVO.emotion_kind == 0)
                {
                    continue;
                }

                // A -1 reads the kind last stored for this position and throws if none was stored
                // yet. Any other value, including 0, is stored first and then used.
                var speakerKind = (sceneVO.speaker_kind == -1) ? speakerKinds[sceneVO.position_kind] : speakerKinds[sceneVO.position_kind] = sceneVO.speaker_kind;
                // A stored 0 yields no path for this scene, and later -1 scenes at the same
                // position also get none.
                if (speakerKind == 0)
                {
                    continue;
                }

                var basePath = $"c_0_{Util.Utils.ZeroPadding(speakerKind, 3)}_{Util.Utils.ZeroPadding(sceneVO.emotion_kind, 4)}";
                if (for2d)
                {
                    var url = $"{AssetBundlePaths.face_scene_2d_path}{basePath}";
                    urls.Add(url);
                    sceneVO.face_scene_2d_asset_bundle_path = url;
                } else
                {
                    var url = $"{AssetBundlePaths.face_scene_path}{basePath}";
                    urls.Add(url);
                    sceneVO.face_scene_asset_bundle_path = url;
                }

            }

            return urls;
        }
    }
}
