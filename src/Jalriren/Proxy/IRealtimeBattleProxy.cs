/*
 * Gathers the server commands of a real-time battle behind one interface; speed and pause take
 * plain flags, and auto-targeting takes the chosen enemy unit.
 */
using Jalriren.VO;

namespace Jalriren.Proxy
{
    /// <summary>
    /// 戦闘中にサーバーへ送るコマンド。戦闘（BaseBattle）はこれを通して送る。
    /// int を返すものは送ったコマンドの publish_timer を返す。
    /// </summary>
    public interface IRealtimeBattleProxy
    {
        int BattleStartCmd();
        void BattleSyncAllCmd();
        void BattlePlayerIdsCmd();
        int BattleSetAutoTargetCmd(EnemyUnitVO a_enemyUnitVO);
        int BattleSortieCmd();
        int BattleWaitCmd();
        int SetAICmd(bool is_set);
        void BattleSpeedCmd(bool speed2x);
        void BattlePauseCmd(bool pause);
    }
}
