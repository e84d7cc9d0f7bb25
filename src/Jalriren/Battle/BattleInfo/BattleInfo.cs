using System.Collections.Generic;

namespace Jalriren.Battle.BattleInfo
{
    /// <summary>
    /// Info(共通の項目用)クラス.
    /// </summary>
    public abstract class InfoBase
    {
        /// <summary>
        /// 戦闘メッセージID.
        /// </summary>
        public int battle_message_id;
    }

    /// <summary>
    /// アクション情報.
    /// </summary>
    public class ActionInfo : InfoBase
    {
        /// <summary>
        /// アクションの詳細
        /// </summary>
        public ActionDetail action;

        /// <summary>
        /// アクションのターゲット
        /// </summary>
        public List<Unit> targets;

        /// <summary>
        /// アクションの使用者
        /// </summary>
        public Unit actor;

        /// <summary>
        /// 使用アイテム情報
        /// </summary>
        public List<Item> items;
    }
    
    /// <summary>
    /// HoT/DoT情報
    /// </summary>
    public class HotDotInfo : InfoBase
    {

        /// <summary>
        /// 効果値
        /// </summary>
        public int value;

        /// <summary>
        /// 対象キャラの情報
        /// </summary>
        public Unit actor;

        /// <summary>
        /// アビリティkind
        /// </summary>
        public int ability_kind;

    }
    
    /// <summary>
    /// 追撃情報.
    /// </summary>
    public class HpBurstInfo : InfoBase
    {
        /// <summary>
        /// ダメージ
        /// </summary>
        public int value;

        /// <summary>
        /// 追撃を使用したキャラの情報
        /// </summary>
        public Unit actor;

        /// <summary>
        /// 追撃アビリティ名
        /// </summary>
        public string ability_name;
    }

    /// <summary>
    /// ヘイストリキャスト情報.
    /// </summary>
    public class HasteRecastInfo : InfoBase
    {
        /// <summary>
        /// 効果値
        /// </summary>
        public int value;

        /// <summary>
        /// 対象キャラの情報
        /// </summary>
        public Unit actor;
    }

    /// <summary>
    /// 自動攻撃ターゲット変更情報.
    /// </summary>
    public class NextAutoTargetInfo
    {
        /// <summary>
        /// プレイヤー
        /// </summary>
        public int player_id;
        
        /// <summary>
        /// ターゲット変更先index
        /// </summary>
        public int target_index;
    }

    /// <summary>
    /// アイテム情報同期情報.
    /// </summary>
    public class SyncItemInfo
    {
        /// <summary>
        /// プレイヤー
        /// </summary>
        public int player_id;
        
        /// <summary>
        /// 使用アイテム情報
        /// </summary>
        public List<Item> items;
    }

    /// <summary>
    /// プレイヤーの詳細情報
    /// </summary>
    public class PlayerDetail
    {
        /// <summary>
        /// プレイヤーのID
        /// </summary>
        public int player_id;

        /// <summary>
        /// パーティーのindex
        /// </summary>
        public int party_index;

        /// <summary>
        /// プレイヤーが見ているターゲットのindex。
        /// </summary>
        public int target_index;

        /// <summary>
        /// パーティーのタイプ
        /// </summary>
        public string party_type;
        
        /// <summary>
        /// 名前
        /// </summary>
        public string name;
               
        /// <summary>
        /// ユニットの待機状態。
        /// </summary>
        public bool waiting;

        /// <summary>
        /// ノックバック状態かどうか
        /// </summary>
        public bool knockback;

        /// <summary>
        /// 入退場の状態
        /// </summary> 
        public int in_out_status;


        /// <summary>
        /// キャラクターのリスト
        /// </summary>
        public List<Unit> units;

        /// <summary>
        /// アイテムのリスト
        /// </summary>
        public List<Item> items;
    }

    /// <summary>
    /// アクションの詳細情報
    /// </summary>
    public class ActionDetail
    {
        /// <summary>
        /// 使用したコマンドの種類.
        /// </summary>
        public string action;

        /// <summary>
        /// アビリティ名.
        /// </summary>
        public string name;

        /// <summary>
        /// アビリティcode
        /// アイテム使用時にはアイテムcode
        /// </summary>
        public int code;

        /// <summary>
        /// コマンドの種別
        /// </summary>
        public int kind;

        /// <summary>
        /// アビリティkind
        /// </summary>
        public int ability_kind;

        /// <summary>
        /// マジックフラグ
        /// </summary>
        public bool magic_flg;

        /// <summary>
        /// ターゲットの種別
        /// </summary>
        public int target_kind;

        /// <summary>
        /// SPを使用したかどうか
        /// </summary>
        public bool use_sp;

        /// <summary>
        /// スタンスかどうか
        /// </summary>
        public bool stance;
    }

    /// <summary>
    /// ユニットの情報
    /// </summary>
    public class Unit
    {
        public const int UNIT_TYPE_PLAYER = Jalriren.VO.BattleVO.UNIT_TYPE_PLAYER;
        public const int UNIT_TYPE_ENEMY = Jalriren.VO.BattleVO.UNIT_TYPE_ENEMY;

        /// <summary>
        /// ユニットタイプ
        /// </summary>
        public int unit_type;

        /// <summary>
        /// マスタid
        /// </summary>
        public int id;

        /// <summary>
        /// バトル中のindex
        /// </summary>
        public int battle_index;

        /// <summary>
        /// パーティのindex
        /// </summary>
        public int party_index;
        
        /// <summary>
        /// 次のターンまで
        /// </summary>
        public int until_next_turn;

        /// <summary>
        /// 行動を起こすのにかかる時間。（ミリ秒）
        /// </summary>
        public int atb_total_msec;
        
        /// <summary>
        /// 残りHP
        /// </summary>
        public int real_hp;

        /// <summary>
        /// 残りMP
        /// </summary>
        public int real_mp;

        /// <summary>
        /// 残りバリアーHP
        /// </summary>
        public int real_barrier_hp;
        
        /// <summary>
        /// バリアーHP最大値
        /// </summary>
        public int max_barrier_hp;

        /// <summary>
        /// HP最大値
        /// </summary>
        public int max_hp;

        /// <summary>
        /// MP最大値
        /// </summary>
        public int max_mp;

        /// <summary>
        /// SP値
        /// </summary>
        public int sp;

        /// <summary>
        /// バフやデバフ情報
        /// </summary>
        public List<Buff> buffs;
        
        /// <summary>
        /// アビリティの情報
        /// </summary>
        public List<Ability> ability_info;

        /// <summary>
        /// 攻撃を受けた後の情報
        /// </summary>
        public Effect effect_info;

        /// <summary>
        /// 位置
        /// </summary>
        public int pos;

        /// <summary>
        /// 敵のヘイト１位のユニットのID
        /// </summary>
        public int hate_unit_id;

        /// <summary>
        /// 時間
        /// </summary>
        public double unixTime;
    }

    /// <summary>
    /// アビリティの情報
    /// </summary>
    public class Ability
    {
        /// <summary>
        /// アビリティコード
        /// </summary>
        public int code;

        /// <summary>
        /// アビリティコマンドの残り時間。（ミリ秒）
        /// </summary>
        public int left_msec;

        /// <summary>
        /// 現在のMP
        /// </summary>
        public int current_mp;

        /// <summary>
        /// This parameterless constructor is kept alongside the three-value one.
        /// </summary>
        public Ability()
        {
        }

        /// <summary>
        /// This sets the ability code, the remaining time in milliseconds and the current MP in one
        /// call.
        /// </summary>
        public Ability(int code, int left_msec, int current_mp)
        {
            this.code = code;
            this.left_msec = left_msec;
            this.current_mp = current_mp;
        }
    }

    /// <summary>
    /// HP、MPの時系列情報
    /// </summary>
    public class Effect
    {
        /// <summary>
        /// エフェクト名
        /// </summary>
        public string effect_name;

        /// <summary>
        /// HP値リスト
        /// </summary>
        public List<int> hp_value;

        /// <summary>
        /// MP値リスト
        /// </summary>
        public List<int> mp_value;

        /// <summary>
        /// バリアーHP値リスト
        /// </summary>
        public List<int> barrier_hp_value;

        /// <summary>
        /// HPの種別
        /// </summary>
        public int hp_type;

        /// <summary>
        /// MPの種別
        /// </summary>
        public int mp_type;

        /// <summary>
        /// ダメージを与える側の名前
        /// </summary>
        public string name;

        /// <summary>
        /// アビリティkind
        /// </summary>
        public int ability_kind;

        /// <summary>
        /// クリティカルが発生したかどうか
        /// </summary>
        public bool critical;

        /// <summary>
        /// マジックダブルが発生したかどうか
        /// </summary>
        public bool double_flg;

        /// <summary>
        /// カウンターが発生したかどうか
        /// </summary>
        public bool counter_flg;

        /// <summary>
        /// かばうが発生したかどうか
        /// </summary>
        public bool cover_flg;

        /// <summary>
        /// ミス判定
        /// </summary>
        public bool miss;
    }

    /// <summary>
    /// 使用アイテム情報
    /// </summary>
    public class Item
    {
        /// <summary>
        /// アイテムコード
        /// </summary>
        public int code;

        /// <summary>
        /// 残り時間
        /// </summary>
        public int left_msec;

        /// <summary>
        /// 所持数
        /// </summary>
        public int num;
        
        /// <summary>
        /// アイテムを使用したユニットのID
        /// </summary>
        public int? unit_id;
    }

    /// <summary>
    /// バフ/デバフ情報
    /// </summary>
    public class Buff
    {
        /// <summary>
        /// アビリティ補正
        /// </summary>
        public int ability_kind;
        
        /// <summary>
        /// 効果の開始（false：終了）
        /// </summary>
        public bool start;

        /// <summary>
        /// バフ（false：デバフ）
        /// </summary>
        public bool buff;

        /// <summary>
        /// 属性
        /// </summary>
        public int attr;

        /// <summary>
        /// レベル
        /// </summary>
        public int level;

        /// <summary>
        /// 効果値
        /// </summary>
        public int value;

        /// <summary>
        /// 残りカウント
        /// </summary>
        public int count;

        /// <summary>
        /// 切り替え先のcode
        /// </summary>
        public int switch_shikihime_code;

        /// <summary>
        /// 切り替えられたアビリティ
        /// </summary>
        public Ability switched_ability;

        /// <summary>
        /// バフ/デバフ対象
        /// </summary>
        public Unit actor;
    }

    /// <summary>
    /// ノックバック情報
    /// </summary>
    public class Knockback
    {
        /// <summary>
        /// プレイヤー情報
        /// </summary>
        public PlayerDetail player_info;

        /// <summary>
        /// 敵のbattle_index。
        /// </summary>
        public int enemy_battle_index;

        /// <summary>
        /// 敵のヘイト１位のユニットのID。
        /// </summary>
        public int hate_top_unit_id;
    }
    
    /// <summary>
    /// スタンプ情報
    /// </summary>
    public class Stamp
    {
        /// <summary>
        /// スタンプ名
        /// </summary>
        public string stamp_name;

        /// <summary>
        /// スタンプを送ったプレイヤーのID
        /// </summary>
        public int player_id;

        /// <summary>
        /// スタンプを送ったプレイヤーが戦闘中かどうか
        /// </summary>
        public bool in_battle;
    }

    /// <summary>
    /// 失敗情報
    /// </summary>
    public class FailedInfo
    {
        /// <summary>
        /// 失敗理由
        /// </summary>
        public string message;

        /// <summary>
        /// 失敗したアクションの種類
        /// </summary>
        public string rejected_cmd;

        /// <summary>
        /// 失敗したユニットの情報
        /// </summary>
        public Unit actor;
    }

    /// <summary>
    /// スタンス準備情報。
    /// </summary>
    public class StancePrepareInfo
    {
        /// <summary>
        /// キャラクターのbattle_index
        /// </summary>
        public int battle_index;
        
        /// <summary>
        /// 名前
        /// </summary>
        public string name;
        
        /// <summary>
        /// 共有対象のリスト
        /// </summary>
        public List<int> share_targets;
    }
}
