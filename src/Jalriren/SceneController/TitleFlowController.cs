namespace Jalriren.SceneController
{
    /// <summary>
    /// タイトルからの流れ
    /// </summary>
    public static class TitleFlowController
    {
        /// <summary>
        /// ゲーム開始時のモード（AppMain.mode に入れる）
        /// </summary>
        public static class Mode
        {
            public const int NEW_GAME = 1;     // プレイヤー未作成
            public const int LOAD_GAME = 2;    // 作成済みのプレイヤーで続きから
            public const int PROLOGUE = 3;     // プロローグの途中
        }
    }
}
