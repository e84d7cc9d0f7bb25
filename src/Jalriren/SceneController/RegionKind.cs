using Jalriren.VO;

namespace Jalriren.SceneController
{
    /// <summary>
    /// ギャラリーが静止画の見せ方を決める種類。STORY はエリアの種類（AreaMasterVO.kind）、
    /// RESULT はリージョンの種類（AreaMasterVO.region_kind）と比べる。
    /// </summary>
    public static class RegionKind
    {
        /// <summary>
        /// ストーリーのエリア。報酬を受け取ると静止画が見られる。
        /// </summary>
        public const int STORY = (int)AreaMasterVO.KIND.STORY;

        /// <summary>
        /// 結果のリージョン。静止画はいつでも見られる。
        /// </summary>
        public const int RESULT = 6;
    }
}
