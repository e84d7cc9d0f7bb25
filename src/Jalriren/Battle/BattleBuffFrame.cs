/*
 * Shows the buff and debuff icons of one battle unit under a given parent object, three at a time,
 * paging through them when there are more. BuffNotify sends each Buff to BuffStart or BuffEnd.
 * These add, update or remove an icon in the shared list, use FindSameIcon to pick the existing
 * icon a Buff belongs to, and then jump back to the first page. Pages rotate only while Update is
 * called repeatedly, once per CHANGE_BUFF_INTERVAL of Utils.GetTimer time. When dead is true,
 * Clear can keep the ability_kind 9999 icon by re-adding its Buff.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.Battle.BattleInfo;
using Jalriren.Util;
using Scenes.ExpeditionMenu.Battle;
using UnityEngine;

namespace Jalriren.Battle
{
    /// <summary>
    /// [アイコンのフレーム] クラス.
    /// </summary>
    public class BattleBuffFrame
    {
        GameObject _buffIconParent;
        BuffIconAsset _buffIconAsset;
        List<BattleBuffIcon> _buffIconList;
        /// <summary>
        /// Page currently shown; page n covers list positions 3n to 3n+2.
        /// </summary>
        int currentShowIndex;
        const int CHANGE_BUFF_INTERVAL = 1000;
        /// <summary>
        /// Zero means the paging timer has not started yet; UpdateBuffIcon sets it on its first
        /// call.
        /// </summary>
        int buffStartTimer = 0;
        /// <summary>
        /// Time elapsed since buffStartTimer, recomputed on each update.
        /// </summary>
        int buffChangeTimer = 0;
        int debuffStartTimer = 0;
        int debuffChangeTimer = 0;

        /// <summary>
        /// Icons are later built from buffIconAsset and attached under iconParentGO; the list
        /// starts empty.
        /// </summary>
        public BattleBuffFrame(BuffIconAsset buffIconAsset,GameObject iconParentGO)
        {
            _buffIconAsset = buffIconAsset;
            _buffIconParent = iconParentGO;
            _buffIconList = new List<BattleBuffIcon>();
        }

        /// <summary>
        /// アイコンのリスト
        /// </summary>
        public List<BattleBuffIcon> buffIconList
        {
            get { return _buffIconList; }
        }

        /// <summary>
        /// アイコンの親オブジェクト
        /// </summary>
        public GameObject buffIconParent
        {
            get { return _buffIconParent; }
        }

        /// <summary>
        /// アイコンのフレーム情報を破棄する。
        /// </summary>
        public void Dispose()
        {
            // The asset can be dropped before Clear because Clear with dead false never builds an
            // icon; the list and parent are released only after Clear has destroyed the icon
            // objects.
            _buffIconAsset = null;
            Clear();
            _buffIconList = null;
            _buffIconParent = null;
        }

        /// <summary>
        /// フレームのリストをクリアする。
        /// </summary>
        public void Clear(bool dead = false)
        {
            var buffResurrection = _buffIconList.FirstOrDefault(a => a.buff.ability_kind == 9999); // 9999が復活の印
            // The Buff is saved before the icons are destroyed and the list is emptied, so it can
            // be re-added below.
            Buff restBuff = null;
            if (buffResurrection != null) restBuff = buffResurrection.buff;
            foreach (BattleBuffIcon icon in _buffIconList)
            {
                Object.Destroy(icon.gameObject);
            }
            // Destroying the GameObjects does not remove them from the list, so the list is
            // emptied separately and holds no destroyed icons afterwards.
            if (_buffIconList != null) if (_buffIconList.Count > 0) _buffIconList.Clear();
            // When dead is true and a 9999 icon existed, a new icon is built from its saved Buff,
            // so it stays visible after the reset.
            if (dead && restBuff != null)
            {
                this.BuffStart(restBuff);
            }
        }

        /// <summary>
        /// [バフ/デバフイベント] が発生した場合に通知を受け取ります。
        /// </summary>
        /// <param name="buff"> バフ/デバフ情報 </param>
        public void BuffNotify(Buff buff)
        {
            // buff.start chooses between adding or updating an icon and removing its matching
            // icon.
            if (buff.start)
            {
                this.BuffStart(buff);
            }
            else
            {
                this.BuffEnd(buff);
            }
        }

        /// <summary>
        /// 特殊効果発動/終了　リスタート
        /// </summary>
        public void Restart()
        {
            // Shows page 0 at once; the paging timer is not reset, so the next page switch can
            // come sooner than a full interval.
            ShowIndexBuff(0);
        }

        /// <summary>
        /// Paging advances only when this is called; each call checks the elapsed time once.
        /// </summary>
        public void Update()
        {
            UpdateBuffIcon();
        }

        /// <summary>
        /// いくつか表示する特殊効果アイコンを変更する
        /// </summary>
        void UpdateBuffIcon()
        {
            // 初期化時
            if (buffStartTimer == 0)
            {
                // The first call only records the start time and changes no page.
                buffStartTimer = Utils.GetTimer();
                return;
            }

            // 特定時間を超えた場合
            buffChangeTimer = Utils.GetTimer() - buffStartTimer;
            if (buffChangeTimer >= CHANGE_BUFF_INTERVAL)
            {
                // タイマー初期化
                buffStartTimer = Utils.GetTimer();
                buffChangeTimer = 0;

                // 特殊効果アイコンエリアに表示されるindex取得(4つ以上特殊効果がある場合のみアニメーション）
                int countMax = 1 + (_buffIconList.Count - 1) / 3;
                // Wraps to page 0 after the last page: with 3 pages the sequence is 0, 1, 2, 0.
                ShowIndexBuff((currentShowIndex + 1) % countMax);
            }
        }

        void ShowIndexBuff(int index)
        {
            currentShowIndex = index;

            // Every icon is hidden first, so only the chosen page stays visible.
            for (int i = 0; i < _buffIconList.Count; i++)
            {
                _buffIconList[i].gameObject.SetActive(false);

            }
            // 該当特殊効果を表示
            for (int i = index * 3; i < index * 3 + 3; i++)
            {
                // The last page may be partial: with 7 icons, page 2 shows only position 6.
                if (i >= _buffIconList.Count) break;
                _buffIconList[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// [バフ/デバフ発動] 状態を実行する
        /// </summary>
        /// <param name="buff"> バフ/デバフ情報 </param>
        void BuffStart(Buff buff)
        {
            // バフアイコンのリストへアイコンを加える.
            this.AddBuffIcon(_buffIconList, _buffIconParent, buff);
            // Adding can change the number of pages, so the display restarts from page 0.
            this.Restart();
        }

        /// <summary>
        /// バフアイコンのリストへアイコンを加える.
        /// </summary>
        /// <param name="iconList"> バフアイコンのリスト </param>
        /// <param name="parentGO"> バフアイコンの親GameObject </param>
        /// <param name="buff"> バフ/デバフ情報 </param>
        void AddBuffIcon(List<BattleBuffIcon> iconList, GameObject parentGO, Buff buff)
        {
            // An existing icon in the same group as buff is reused instead of adding a second
            // icon.
            var iconSame = FindSameIcon(iconList, buff);
            if (iconSame != null)
            {
                // Only the value label is refreshed here; the icon keeps its earlier Buff object
                // unless Initialize runs below.
                iconSame.UpdateBuffValue(buff);
                
                // When the buff/debuff flag differs from the stored one, the texture and info are
                // fetched again, and Initialize stores the new Buff.
                if (iconSame.buff.buff != buff.buff)
                {
                    string info = string.Empty;
                    var newTexture = _buffIconAsset.GetIcon(buff, out info);
                    iconSame.Initialize(newTexture, buff, info);
                }

                return;
            }

            // With no match, a new icon is built and appended at the end, so it lands on the last
            // page.
            var icon = _buffIconAsset.BuildBattleBuffIcon(buff);
            iconList.Add(icon);
            // Passing false keeps the icon's local layout values relative to the new parent
            // instead of preserving its world position.
            icon.transform.SetParent(parentGO.transform, false);
        }

        /// <summary>
        /// [バフ/デバフ終了] 状態を実行する
        /// </summary>
        /// <param name="buff"> バフ/デバフ情報 </param>
        void BuffEnd(Buff buff)
        {
            // Removing an icon shifts later icons to earlier positions, so the display restarts
            // from page 0.
            RemoveBuffIcon(_buffIconList, buff);
            this.Restart();
        }

        /// <summary>
        /// バフアイコンのリストからアイコンを削除する.
        /// </summary>
        /// <param name="iconList"> バフアイコンのリスト </param>
        /// <param name="buff"> バフ/デバフ情報 </param>
        void RemoveBuffIcon(List<BattleBuffIcon> iconList, Buff buff)
        {
            // The icon is found with the same grouping used when adding, so for ability_kind 2 an
            // end notice with attr 2 can remove an icon created for attr 1.
            var icon = FindSameIcon(iconList, buff);
            if (icon == null)
            {
                return;
            }

            // The icon leaves the list before its object is destroyed, so the list never holds a
            // destroyed icon.
            iconList.Remove(icon);
            Object.Destroy(icon.gameObject);
        }

        /// <summary>
        /// バフアイコンのリストから同じ物を探す。
        /// </summary>
        /// <param name="iconList">バフアイコンのリスト</param>
        /// <param name="buff">バフ/デバフ情報</param>
        /// <returns>見つかったBuffIcon</returns>
        BattleBuffIcon FindSameIcon(List<BattleBuffIcon> iconList, Buff buff)
        {
            // ability_kindの値で比較の仕方がちがう。
            if (buff.ability_kind == 2)
            {
                //属性補正
                switch (buff.attr)
                {
                    // For ability_kind 2, attr 1, 2 and 3 share one icon: a new attr 3 buff
                    // matches an existing attr 1 icon of that kind.
                    case 1:
                    case 2:
                    case 3:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                            (icon.buff.attr == 1 ||
                             icon.buff.attr == 2 ||
                             icon.buff.attr == 3));
                    // The remaining cases require the same attr, which the final match at the end
                    // also does; any other attr falls through to it.
                    case 10:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                                                               icon.buff.attr == 10);
                    case 11:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                                                               icon.buff.attr == 11);
                    case 12:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                                                               icon.buff.attr == 12);
                    case 20:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                                                               icon.buff.attr == 20);
                    case 21:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                                                               icon.buff.attr == 21);
                    case -1:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                                                               icon.buff.attr == -1);
                }
            }
            else if (buff.ability_kind == 10 || buff.ability_kind == 2016)
            {
                // For ability_kind 10 and 2016 there are two groups: attr 1 to 3, and attr 10, 11,
                // 12, 20 and 21.
                switch (buff.attr)
                {
                    case 1:
                    case 2:
                    case 3:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                                                               (icon.buff.attr == 1 ||
                                                               icon.buff.attr == 2 ||
                                                               icon.buff.attr == 3));
                    // Example: with an ability_kind 10 icon of attr 11 in the list, a buff of kind
                    // 10 and attr 20 matches it.
                    case 10:
                    case 11:
                    case 12:
                    case 20:
                    case 21:
                        return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind &&
                                                               (icon.buff.attr == 10 ||
                                                               icon.buff.attr == 11 ||
                                                               icon.buff.attr == 12 ||
                                                               icon.buff.attr == 20 ||
                                                               icon.buff.attr == 21));
                    default:
                        break;
                }
            }
            // Default rule: same ability_kind and same attr, returning the first such icon or
            // null.
            return iconList.FirstOrDefault(icon => icon.buff.ability_kind == buff.ability_kind && 
                                                   icon.buff.attr == buff.attr);
        }
    }
}
