/*
 * Fills the compose preview panel for an emblem and an exp gain. The panel shows the rank before
 * and after, a two-color exp gauge, and the passive abilities of the emblem kind at the resulting
 * rank. SetData derives the resulting rank from the rank master table, then passes the numbers to
 * SetRank, SetExp and BuildAfterComposePassiveAbility in that order. The select screen calls it
 * with the materials' exp while materials are chosen, and with 0 after a rank-changing compose.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;

namespace Scenes.Produce
{
    /// <summary>
    ///     記章の合成結果表示用のModuleクラスです
    /// </summary>
    public class ComposeEmblemResultModule : MonoBehaviour
    {
        /// <summary>
        ///     合成前のランク表示テキスト
        /// </summary>
        [SerializeField] private Text _beforeRankText;

        /// <summary>
        ///     合成後のランク表示テキスト
        /// </summary>
        [SerializeField] private Text _afterRankText;

        /// <summary>
        ///     パッシブアビリティの Prefab
        /// </summary>
        [SerializeField] private GameObject _passiveAbilityPrefab;

        /// <summary>
        ///     パッシブアビリティを格納する親
        /// </summary>
        [SerializeField] private Transform _passiveAbilityList;

        /// <summary>
        ///     経験値ゲージ StartPoint
        /// </summary>
        [SerializeField] private RectTransform _barParent;

        /// <summary>
        ///     経験値ゲージ
        /// </summary>
        [SerializeField] private RectTransform _greenBar;

        /// <summary>
        ///     経験値ゲージ
        /// </summary>
        [SerializeField] private RectTransform _yellowBar;

        /// <summary>
        ///     次のランクまでのEXP
        /// </summary>
        [SerializeField] private Text _nextRankText;

        /// <summary>
        ///     記章の情報をセットするメソッド
        /// </summary>
        ///
        /// <param name="emblemVO">記章データ</param>
        public void SetData(EmblemVO emblemVO, int exp)
        {
            // Total exp after composing: 80 current exp plus 50 from materials gives 130.
            var sumExp = emblemVO.exp + exp;

            // 合成後のランクを取得
            var vo = MasterVO.Instance.EmblemRankMasterVOs.FirstOrDefault(v => sumExp < v.required_exp);
            // The first entry in table order whose required_exp exceeds the total gives the
            // resulting rank. When no entry does, the total is past every threshold and the entry
            // for rank 5 is used.
            if (vo == null)
            {
                vo = MasterVO.Instance.EmblemRankMasterVOs.FirstOrDefault(v => v.rank == 5);
            }
            var afterRank = vo.rank;

            // 次のランク取得に必要なEXPとランクを取得
            var nextExp = emblemVO.GetNextExp(afterRank);
            // thisRank is the required_exp of the rank below afterRank, or 0 for rank 1, and it is
            // subtracted from the current exp.
            var thisRank = afterRank == 1
                ? 0
                : MasterVO.Instance.EmblemRankMasterDic[afterRank - 1].required_exp;
            // Clamped at 0, so current exp below thisRank, as when the rank goes up, gives no
            // existing part.
            var beforeExp = emblemVO.exp - thisRank <= 0 ? 0 : emblemVO.exp - thisRank;

            // ランクテキストを書き換える
            SetRank(emblemVO.rank, afterRank, exp);

            // 経験値ゲージを書き換える
            var greenExp = afterRank == emblemVO.rank ? beforeExp : 0;
            // Green shows exp already held, but only when the rank does not change. Yellow
            // combines the gain with GetNextExp and GetRemainingEXP for the resulting rank.
            var yellowExp = nextExp - emblemVO.GetRemainingEXP(afterRank) - beforeExp + exp;

            SetExp(nextExp, greenExp, yellowExp);

            // 効果増強スキルを表示する
            BuildAfterComposePassiveAbility(emblemVO, afterRank);
        }

        /// <summary>
        ///     記章のランク情報をセットするメソッド
        /// </summary>
        ///
        /// <param name="beforeRank">合成前の記章ランク</param>
        /// <param name="afterRank">合成後の記章ランク</param>
        /// <param name="exp">獲得経験値</param>
        private void SetRank(int beforeRank, int afterRank, int exp)
        {
            // Both texts are cleared first, so a zero rank or a zero gain leaves the matching text
            // empty instead of keeping the previous call's value.
            _beforeRankText.text = _afterRankText.text = string.Empty;

            if (beforeRank != 0)
            {
                _beforeRankText.text = "ランク: " + EmblemMasterVO.rankNameDic[beforeRank];
            }

            // With exp 0 only the before-rank text is filled. The after-rank text gets a different
            // color when the rank changes.
            if (afterRank != 0 && exp != 0)
            {
                _afterRankText.color = beforeRank == afterRank ? Color.white : new Color(255, 255, 0);
                _afterRankText.text = "ランク: " + EmblemMasterVO.rankNameDic[afterRank];
            }
        }

        /// <summary>
        ///     記章の経験値のゲージをセットするメソッド
        /// </summary>
        ///
        /// <param name="nextExp">次の経験値</param>
        /// <param name="yellowExp">ゲージに表示する黄色の経験値</param>
        /// <param name="greenExp">ゲージに表示する緑の経験値</param>
        private void SetExp(int nextExp, int greenExp, int yellowExp)
        {
            // 次のランクのEXPが0 = 最大ランク時
            if (nextExp == 0)
            {
                _greenBar.sizeDelta = new Vector3(0, _greenBar.sizeDelta.y);
                _yellowBar.sizeDelta = new Vector3(0, _yellowBar.sizeDelta.y);

                // 最大ランクに到達している文言
                _nextRankText.text = "最大ランクに到達しています";
            }
            else
            {
                // ゲージの最大幅を取得
                var maxBarWidth = _barParent.sizeDelta.x;
                // With nextExp 200, green 50 and yellow 100, the bars take a quarter and a half of
                // _barParent's width.
                var greenWidthRate = (float) greenExp / nextExp;
                var yellowWidthRate = (float) yellowExp / nextExp;

                // Rates above 1 are capped so a bar never exceeds the parent's width; there is no
                // lower bound.
                if (greenWidthRate > 1f)
                {
                    greenWidthRate = 1f;
                }

                if (yellowWidthRate > 1f)
                {
                    yellowWidthRate = 1f;
                }

                // それぞれの比率を元にゲージを変更
                _greenBar.sizeDelta = new Vector3(maxBarWidth * greenWidthRate, _greenBar.sizeDelta.y);
                _yellowBar.sizeDelta = new Vector3(maxBarWidth * yellowWidthRate, _yellowBar.sizeDelta.y);

                // 次のランクまでの必要経験値
                var remainingExp = nextExp - greenExp - yellowExp >= 0 ? nextExp - greenExp - yellowExp : 0;
                // Remaining exp is floored at 0, so nextExp 200 with green 50 and yellow 180 shows
                // 0.
                _nextRankText.text = $"次のランクまであと{remainingExp.ToString()}exp";
            }
        }

        private void BuildAfterComposePassiveAbility(EmblemVO emblemVO, int finallyRank)
        {
            // 別の画面からまた開かれるかもしれないので、1以上だったら消す
            while (_passiveAbilityList.transform.childCount > 1)
            {
                // Child 0 is kept and every later child is removed. DestroyImmediate is needed
                // because Destroy would leave childCount unchanged and the loop would never end.
                DestroyImmediate(_passiveAbilityList.transform.GetChild(1).gameObject);
            }

            // Looks up the master entry of the same kind at the resulting rank, so the abilities
            // shown are those after composing.
            var emblemMasterVO = MasterVO.Instance.EmblemMasterVOs.FirstOrDefault(
                vo => emblemVO.master.kind == vo.kind && vo.rank == finallyRank);

            var isActiveRolePassiveAbility = false;

            // The flag is set only when a role ability exists, and it is passed to both items, so
            // the normal ability's item also depends on it.
            if (emblemMasterVO.rolePassiveAbilityVO != null)
            {
                // 「職種効果 有効時」と「職種効果 無効時」ではアクティブ時の文字色が逆
                isActiveRolePassiveAbility = true;
                var passiveAbilityObj = Instantiate(_passiveAbilityPrefab);
                passiveAbilityObj.GetComponent<EmblemPassiveAbilityListItem>().SetData(emblemMasterVO.rolePassiveAbilityVO.description, "職種効果 有効時", isActiveRolePassiveAbility);
                passiveAbilityObj.transform.SetParent(_passiveAbilityList.transform, false);
                passiveAbilityObj.SetActive(true);
            }

            if (emblemMasterVO.normalPassiveAbilityVO != null)
            {
                var passiveAbilityObj = Instantiate(_passiveAbilityPrefab);
                passiveAbilityObj.GetComponent<EmblemPassiveAbilityListItem>().SetData(emblemMasterVO.normalPassiveAbilityVO.description, "<color=white>職種効果 無効時</color>", isActiveRolePassiveAbility);
                passiveAbilityObj.transform.SetParent(_passiveAbilityList.transform, false);
                passiveAbilityObj.SetActive(true);
            }
        }
    }
}
