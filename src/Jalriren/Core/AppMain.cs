/*
 * Holds app-wide game settings and the current main mode, a plain integer set through setMode from
 * the MODE_ constants below.
 */
using UnityEngine;
namespace Jalriren.Core
{
    public class AppMain
    {
        /// <summary>
        /// Mode codes are grouped by tens per phase. Each group starts with an INIT step followed
        /// by WAIT or LOOP steps, and the field codes start at 100.
        /// </summary>
        public const int MODE_NONE = 0;
        public const int MODE_CHAR_MAKE_INIT = 10;
        public const int MODE_CHAR_MAKE_LOOP = 11;
        public const int MODE_OPENING_INIT = 20;
        public const int MODE_OPENING_INIT_WAIT = 21;
        public const int MODE_OPENING_LOOP = 22;
        public const int MODE_PLAYER_MAKE_INIT = 30;
        public const int MODE_PLAYER_MAKE_LOOP = 31;
        public const int MODE_INIT_FAYE_START = 40;
        public const int MODE_INIT_START = 41;
        public const int MODE_INIT_WAIT = 42;
        public const int MODE_DATA_INIT_WAIT = 43;
        public const int MODE_LOOP = 44;
        public const int MODE_FIELD_INIT = 100;
        public const int MODE_FIELD_LOOP = 101;

        public int mode;                // ゲームメインモード
        /// <summary>
        /// All three volume levels start at 80.
        /// </summary>
        public int main_volume = 80;          // メインボリューム
        public int se_volume = 80;            // SE プレイヤーボリューム
        public int bgm_volume = 80;         // BGM プレイヤーボリューム
        public int battle_effect_type;

        public bool battleCanRestartApiCalled; //バトル終了後の再戦可能確認Apiが呼ばれた

        public AppMain()
        {
        }
        /// <summary>
        /// Plain assignment; any integer is accepted, not just the MODE_ constants.
        /// </summary>
        public void setMode(int a_mode)
        {
            this.mode = a_mode;
        }
    }
}
