/*
 * Drives a boss's on-screen panel: the HP fill, the numeric HP, the gauge and name colors, and a
 * row of buff icons. Init stores the boss data and battle unit, shows the panel and sets the name.
 * SetBoss only swaps those references, so nothing on screen changes until UpdateBossHPGauge runs.
 * That update recomputes the fill and number from the stored data, switches to a red material when
 * less than 30% is left, and then rebuilds the buff icons from the battle unit's buff frame.
 * MaskSetting grays or restores the panel by target kind, and OnDestroy frees the one material
 * this component creates.
 */
using System.Collections.Generic;
using Jalriren.Battle;
using Jalriren.Battle.Unit;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.ExpeditionMenu.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.Battle.UI
{
    /// <summary>
    /// バトルボスＨＰゲージ
    /// </summary>
    public class BossHPGauge : MonoBehaviour
    {
        [SerializeField] private BuffIconAsset buffIconAsset;
        private EnemyUnitVO bossUnit;
        private EnemyBattleUnit bossBattleUnit;

        [SerializeField] private GameObject gauge;
        [SerializeField] private Image hp;
        [SerializeField] private Image gaugeFrame;
        [SerializeField] private Text num;
        [SerializeField] private Text unitName;

        [SerializeField] private GameObject content;
        /// <summary>
        /// Template image that is cloned once per buff into content; each clone is activated, and
        /// that is how the next refresh finds and destroys it.
        /// </summary>
        [SerializeField] private RawImage icon;

        /// <summary>
        /// Created on the first low-HP update and reused after that; this component owns it and
        /// destroys it in OnDestroy.
        /// </summary>
        private Material redMaterial;

        private void OnDestroy()
        {
            if (redMaterial != null) Destroy(redMaterial);
        }

        /// <summary>
        /// ボスリソース読み込み
        /// </summary>
        /// <param name="vo">ボスのデータ</param>
        public void Init(EnemyUnitVO vo, EnemyBattleUnit unit)
        {
            this.bossUnit = vo;
            this.bossBattleUnit = unit;
            SetShow();
            unitName.text = bossUnit.name;
        }

        /// <summary>
        /// ボスデータ設定
        /// </summary>
        /// <param name="vo"></param>
        public void SetBoss(EnemyUnitVO vo, EnemyBattleUnit unit)
        {
            this.bossUnit = vo;
            this.bossBattleUnit = unit;
        }

        public void SetShow()
        {
            this.gameObject.SetActive(true);
        }

        public void SetHide()
        {
            this.gameObject.SetActive(false);
        }

        public bool IsShow()
        {
            return this.gameObject.activeSelf;
        }

        /// <summary>
        /// Kind 10 and any unlisted kind restore white, kinds 1, 2, 4, 6 and 7 gray the gauge,
        /// frame and name, and kind 0 leaves the current colors as they are.
        /// </summary>
        public void MaskSetting(BattleTarget battleTarget)
        {

            switch (battleTarget.GetTargetKind())
            {
                case 10:
                    StopMask_Boss();
                    break;
                case 1:
                case 2:
                case 4:
                case 6:
                case 7:
                    StartMask_Boss();
                    break;
                case 0:
                    break;

                default:
                    StopMask_Boss();
                    break;
            }
        }

        /// <summary>
        /// ボスＨＰ更新
        /// </summary>
        public void UpdateBossHPGauge()
        {
            if (bossUnit != null)
            {
                // The float casts keep the division from truncating: 250 of 1000 HP gives 0.25,
                // which is under 0.3 and picks the red material, while integer division would give
                // 0.
                hp.fillAmount = (float)bossUnit.battle_real_hp / (float)bossUnit.max_hp;
                if (hp != null)
                {
                    Shader shader;
                    if (hp.fillAmount < 0.3f)
                    {
                        // If the shader is not found, Shader.Find returns null and the gauge keeps
                        // whatever material it already had.
                        shader = Shader.Find("Custom/Red");
                        if (shader != null)
                        {
                            // The red material is made once and reused while HP is low.
                            if (redMaterial == null) redMaterial = new Material(shader);
                            hp.material = redMaterial;
                        }
                    }
                    else
                    {
                        // At 30% or more the image goes back to its default UI material; the red
                        // material stays cached for the next drop.
                        hp.material = hp.defaultMaterial;
                    }
                }
                num.text = string.Empty + bossUnit.battle_real_hp;
            }
            // Buff icons are refreshed even when no boss data is set, as long as a battle unit is.
            UpdateBuff();
        }

        void StartMask_Boss()
        {
            hp.color = Color.gray;
            gaugeFrame.color = Color.gray;
            unitName.color = Color.gray;
        }

        public void StopMask_Boss()
        {
            hp.color = Color.white;
            gaugeFrame.color = Color.white;
            unitName.color = Color.white;
        }

        private void UpdateBuff()
        {
            if (bossBattleUnit != null)
            {

                // Only active children are removed, so inactive children of content stay. Destroy
                // takes effect after the current frame, so the loop still sees every child.
                foreach (Transform child in content.transform)
                {
                    if(child.gameObject.activeSelf)Destroy(child.gameObject);
                }
                if (bossBattleUnit._buffFrame != null)
                {
                    List<BattleBuffIcon> iconList = bossBattleUnit._buffFrame.buffIconList;
                    foreach (var buffIcon in iconList)
                    {
                        var obj = Instantiate(icon);
                        var buff = buffIcon.buff;
                        var text = string.Empty;
                       
                        // The label text returned through the out parameter is not used here; only
                        // the texture is shown.
                        Texture2D tex = buffIconAsset.GetIcon(buff, out text);

                        obj.gameObject.SetActive(true);
                        // Passing false keeps the clone's local layout values instead of
                        // preserving its world position under the new parent.
                        obj.transform.SetParent(content.transform,false);

                        obj.texture = tex;
                    }
                }
            }
        }
    }
}
