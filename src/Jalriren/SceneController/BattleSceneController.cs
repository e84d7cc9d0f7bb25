namespace Jalriren.SceneController
{
    /// <summary>
    /// バトルシーン共通の定義
    /// </summary>
    public static class BattleSceneController
    {
        /// <summary>
        /// バトルで再生するボイスの種類（VoiceMasterVO のボイスID）
        /// </summary>
        public enum BATTLE_VOICE_TYPE
        {
            CheckResult = 4,        // 勝利してリザルト確認
            END_PERPETUATE = 6,     // 戦闘棄権（帰還）
        }
    }
}
