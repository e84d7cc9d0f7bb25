/*
 * Keeps the client-side state of one battle: its parties, their order on the field, enemy data,
 * mode codes and result data. Player details from the battle server arrive through
 * FromBattleServerSyncAll or FromBattleServerPlayer. These update the matching BattlePartyVO in
 * battle_partyVOs, record moves between the field and standby, and rebuild sort_battle_partyVOs
 * through PartySort. Setting id derives the info and command channel names. OnChangePartyAction
 * lets listeners react when the local player's own party changes side.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Jalriren.Battle;
using BattleInfo = Jalriren.Battle.BattleInfo;
using Jalriren.Util;

namespace Jalriren.VO
{
    public class BattleVO
    {
        /// <summary>
        /// Invoked only for the local player's party: 1 when it leaves the field (positive
        /// party_index to zero or below) and 2 when it enters it. The no-op default means it can be
        /// called without a null check.
        /// </summary>
        public System.Action<int> OnChangePartyAction = _ => { };

        public int matching_id = -1;

        // 新バトル20150528(Join Infoなし)
        public int area_code;

        /// <summary>
        /// Every party in the battle, in insertion order; GetBattlePartyVO, ActivePartyCnt,
        /// PartySort and p_battle_unitVOs all read this list.
        /// </summary>
        public List<BattlePartyVO> battle_partyVOs = new List<BattlePartyVO>();
        /// <summary>
        /// Rebuilt by PartySort: it holds at most one party each for party_index 1, 2 and 3, in
        /// that order.
        /// </summary>
        public List<BattlePartyVO> sort_battle_partyVOs = new List<BattlePartyVO>();

        public List<UnitVO> p_active_unitVOs = new List<UnitVO>();

        // バトル終了後のリザルト情報
        public BattleResultVO battleResultVO = new BattleResultVO();

        public const int UNIT_TYPE_PLAYER = 1;
        public const int UNIT_TYPE_ENEMY = 2;

        public const int TYPE_NONE = 0;
        public const int TYPE_PLUS = 1;
        public const int TYPE_MINUS = 2;

        public SpeedRunVO speed_run_vo;
        public HuntingVO hunting_vo;

        public int repeatNum;
        public int currntRepeatNum;

        // NOTE:いまのところ挑発はRAIDにしか存在しない (not SOLO)
        public BattleType battleType;

        public enum BattleType
        {
            SOLO = 0,
            RAID = 1
        }

        /// <summary>RaidMasterVO.kind</summary>
        public enum RaidKind { RAID_BOSS = 1 }

        private int _id;
        private string _infoCh;
        private string _cmdCh;
        public bool matching_flg = false;
        public bool named_encount_flg = false;

        public string infoCh { get { return _infoCh; } }
        public string cmdCh { get { return _cmdCh; } }

        /// <summary>
        /// Setting id also rebuilds both channel strings, e.g. id 42 gives "/battle/42/info" and
        /// "/battle/42/command". infoCh and cmdCh only return the stored strings, so id must be
        /// assigned before they are read.
        /// </summary>
        public int id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                var str = _id.ToString();
                _infoCh = "/battle/" + str + "/info";
                _cmdCh = "/battle/" + str + "/command";
            }
        }

        /// <summary>
        /// Builds a fresh list on every read by walking battle_partyVOs in order and each party's
        /// unitVOs in order.
        /// </summary>
        public List<UnitVO> p_battle_unitVOs
        {
            get
            {
                var unitVOs = new List<UnitVO>();
                foreach (var battle_party in battle_partyVOs)
                {
                    foreach (var unit in battle_party.unitVOs)
                    {
                        unitVOs.Add(unit);
                    }
                }
                return unitVOs;
            }
        }

        /// <summary>
        /// Linear search returning the first party whose player_id matches, or null when none
        /// matches or the list itself is null.
        /// </summary>
        public BattlePartyVO GetBattlePartyVO(int a_player_id)
        {
            if (battle_partyVOs == null)
            {
                return null;
            }
            for (int i = 0; i < battle_partyVOs.Count; i++)
            {
                if (battle_partyVOs[i].player_id == a_player_id)
                {
                    return battle_partyVOs[i];
                }
            }
            return null;
        }

        // ２重登録対策
        public UnitVO SearchUnitFromBattleUnitVOsByUnitId(int a_unit_id)
        {
            // Each read of p_battle_unitVOs rebuilds the list, so this walks every unit of every
            // party and returns the first unit with the given id, or null.
            if (p_battle_unitVOs == null)
            {
                return null;
            }
            foreach (UnitVO unit in p_battle_unitVOs)
            {
                if (unit.id == a_unit_id)
                    return unit;
            }
            return null;
        }

        /// <summary>
        /// Walks every party's units and copies the party's player_name onto each one.
        /// </summary>
        public void UpdateBattleUnits()
        {
            foreach (BattlePartyVO battle_party in battle_partyVOs)
            {
                foreach (UnitVO unit in battle_party.unitVOs)
                {
                    unit.player_name = battle_party.player_name;

                    if (SearchUnitFromBattleUnitVOsByUnitId(unit.id) == null)
                    {
                        p_battle_unitVOs.Add(unit);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from an empty list, then takes the first party found with party_index 1, then 2,
        /// then 3. For example, indices [3, 0, 1] give [the index-1 party, the index-3 party].
        /// Parties at 0 or below, above 3, or repeating an index already taken are left out.
        /// </summary>
        public void PartySort()
        {
            sort_battle_partyVOs.Clear();

            foreach (var party in battle_partyVOs)
            {
                if (party.party_index == 1)
                {
                    sort_battle_partyVOs.Add(party);
                    break;
                }
            }
            foreach (var party in battle_partyVOs)
            {
                if (party.party_index == 2)
                {
                    sort_battle_partyVOs.Add(party);
                    break;
                }
            }
            foreach (var party in battle_partyVOs)
            {
                if (party.party_index == 3)
                {
                    sort_battle_partyVOs.Add(party);
                    break;
                }
            }
        }

        public int NumPartys()
        {
            return battle_partyVOs.Count;
        }

        // 20140529 NOTE:バトル開始時30秒程度でsnok送受信バグ対応
        public void FromBattleServerPlayer(BattleInfo.PlayerDetail a_player)
        {
            // A player id with no party already in battle_partyVOs is logged and ignored, so
            // parties must be registered before server updates for them arrive.
            var id = a_player.player_id;
            var bpvo = GetBattlePartyVO(id);

            if (bpvo == null)
            {
                Utils.LogError("fromBattleServerJoin : error player id" + id);
                return;
            }

            var index = a_player.party_index;

            // プレイヤーの出撃フォロー

            if (bpvo.party_index != index)
            {
                // A positive party_index means on the field, and zero or below means standby; only
                // a crossing between the two sets changeParty. For example, 2 → 0 sets 1 and saves
                // 2 as old_party_index, 0 → 3 sets 2, and 1 → 2 only updates the index.
                if (bpvo.party_index > 0)
                {
                    // プレイヤーフロアからの解放状態
                    if (index <= 0)
                    {
                        bpvo.old_party_index = bpvo.party_index;
                        bpvo.changeParty = 1;

                        // 控え
                        if (Core.App.core.playerVO.id == id)
                        {
                            OnChangePartyAction(1);
                        }
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        bpvo.changeParty = 2;

                        // 展開
                        if (Core.App.core.playerVO.id == id)
                        {
                            OnChangePartyAction(2);

                        }
                    }
                }
            }
            bpvo.party_index = index;
            // all_party_order is filled only once, from the first index received while it is still
            // -1.
            if (bpvo.all_party_order == -1)
            {
                bpvo.all_party_order = index;
            }

            bpvo.knockback = a_player.knockback;

            // The party takes the server's unit data first; re-sorting afterwards lets
            // sort_battle_partyVOs reflect the new party_index.
            bpvo.FromBattleServerJoin(a_player.units);


            PartySort();
        }

        public void FromBattleServerSyncAll(List<BattleInfo.PlayerDetail> a_info)
        {
            // Entries whose party_type is not "player" are skipped; each player entry goes through
            // FromBattleServerPlayer.
            foreach (var d in a_info)
            {
                if (d.party_type == "player")
                {
                    FromBattleServerPlayer(d);
                }
            }
            PartySort();
        }


        // FROM:出撃人数数取得
        public int ActivePartyCnt()
        {
            // Counts only parties on the field, meaning party_index above zero.
            int retPartyNum = 0;
            List<BattlePartyVO> lBpvos = battle_partyVOs;
            foreach (BattlePartyVO vo_a in lBpvos)
            {
                if (vo_a.party_index > 0)
                {
                    retPartyNum++;
                }
            }
            return retPartyNum;
        }

        // 挑発状態
        public int mode;
        public const int BATTLE_MODE_ERROR = -1;
        public const int BATTLE_MODE_BEFORE_START = 0; // バトル開始前
        public const int BATTLE_MODE_IN_BATTLE = 1;    // 挑発開始後
        public const int BATTLE_MODE_FINALIZE = 3;       // HP=0にした直後
        public const int BATTLE_MODE_FINISHED = 10;      // Finish
        public const int BATTLE_MODE_ANSWER = 100;     // クライアント⇔サーバー間の通信モード

        public int owner_id;
        public int status;
        public int kind;
        public bool solo;
        public int join_permission;           // 戦闘参加条件
        public string bgm_path
        {
            // Resolved on first read from the last code in iEnemyGroupCodes and then kept. The
            // list needs at least one code, because Enumerable.Last throws on an empty sequence. A
            // null lookup result is not kept, so the lookup runs again on the next read.
            get { return _bgm_path = _bgm_path ?? EnemyGroupMasterVO.FindBgmPath(iEnemyGroupCodes.Last()); }
        }

        public string image_name;
        public int limit_time;
        public List<EnemyUnitVO> enemy_unitVOs;

        public List<int> iEnemyGroupCodes = new List<int>();
        private string _bgm_path;
    } // end of BattleVO
} // end of namespace
