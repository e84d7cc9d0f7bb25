/*
 * Holds the shared UI textures and sprites, assigned in the Inspector, that other components read
 * through SceneLoader.Instance.uiAssets. Examples include the job and attribute icons, rarity
 * stars and matching lamps.
 */
using UnityEngine;

namespace Scenes.Shared
{
    public class UITextureAssets : MonoBehaviour
    {
        /// <summary>
        /// RarityStars reads index 0 for small stars and index 5 for the large one, so this array
        /// needs at least six entries.
        /// </summary>
        public Texture2D[] rarityStars;
        /// <summary>
        /// JobAttrIcon uses these six unsuffixed job icons, and iconSword doubles as its fallback
        /// for unknown kinds.
        /// </summary>
        public Texture2D iconSword;
        public Texture2D iconSpear;
        public Texture2D iconBow;
        public Texture2D iconAxe;
        public Texture2D iconMagic;
        public Texture2D iconHeal;
        public Texture2D iconSwordPlain;
        public Texture2D iconSpearPlain;
        public Texture2D iconBowPlain;
        public Texture2D iconAxePlain;
        public Texture2D iconMagicPlain;
        public Texture2D iconHealPlain;
        /// <summary>
        /// JobAttrIcon maps its five attribute kinds to these textures and uses iconNon for any
        /// other value.
        /// </summary>
        public Texture2D iconFire;
        public Texture2D iconWater;
        public Texture2D iconWind;
        public Texture2D iconLight;
        public Texture2D iconDark;
        public Texture2D iconNon;
        public Texture2D iconAttrCrash;
        public Texture2D iconAttrCut;
        public Texture2D iconAttrPierce;
        public Texture2D iconAttrFire;
        public Texture2D iconAttrWater;
        public Texture2D iconAttrWind;
        public Texture2D iconAttrLight;
        public Texture2D iconAttrDark;
        public Texture2D iconAttrMagic;
        public Texture2D iconAttrAll;
        public Texture2D rankWhite;
        public Texture2D rankBronze;
        public Texture2D rankSilber;
        public Texture2D rankGold;
        public Texture2D rankPurple;
        public Texture2D rankRaibow;
        public Texture2D iconSwordBoss;
        public Texture2D iconSpearBoss;
        public Texture2D iconBowBoss;
        public Texture2D iconAxeBoss;
        public Texture2D iconMagicBoss;
        public Texture2D iconHealBoss;
        public Texture2D[] iconSoul;
        public Texture2D[] partyBase;
        public Sprite[] partyFrame;
        public Sprite[] partyBG; // クエスト選択でパーティ選択する部分の背景画像
        /// <summary>
        /// RequirePlayerLamps fills slots past member_count with this texture and the member slots
        /// with the one below.
        /// </summary>
        public Texture2D _lampEmptyIcon; // ランプアイコン(空)
        public Texture2D _lampExistIcon; // ランプアイコン(居る)
        // バトルスタート演出
        public Texture2D[] _stampBalloon; // バトルスタート演出スタンプの吹き出し部分
        public Texture2D[] _raidDifficultyIcons; // 攻略の難易度
        public Sprite[] _raidDifficultyIconSprites;
        public Texture2D[] _redNum;
        public Texture2D[] _yellowNum;
        public Texture2D[] _enterableCounterIcon; // 挑戦回数カウンターアイコン
        public Sprite[] _charMapFrame; // 地図の枠
        public Texture2D _raidMenuModal; // レイド画面の説明テキストの画面
    }
}
