namespace Jalriren.SceneController
{
    /// <summary>
    /// レイド戦の進行状況（battles/battle_mode の mode）
    /// </summary>
    public enum RAID_MODE
    {
        STARTED,        // 開始済み
        ENTERED,        // 参加済み
        COMPLETED,      // 終了
        RETRY,          // 再戦待ち
    }
}
