namespace Jalriren.SceneController
{
    /// <summary>
    /// NPC マスターのコード
    /// </summary>
    public static class NPC
    {
        /// <summary>
        /// 生成画面の NPC
        /// </summary>
        public const int MASTER_TYPE_4 = 4;
    }
}
