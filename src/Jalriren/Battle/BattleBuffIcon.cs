/*
 * Holds one buff or debuff on a RawImage icon. Initialize sets the texture, the value label and
 * the stored Buff and info; UpdateBuffValue re-renders only the label; UpdateBuffTexture swaps
 * only the image.
 */
using Jalriren.Battle.BattleInfo;
using UnityEngine;
using UnityEngine.UI;
namespace Jalriren.Battle
{
    /// <summary>
    /// バフやデバフを管理するアイコン
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class BattleBuffIcon : MonoBehaviour
    {
        /// バフ/デバフ情報
        public Buff buff{ get; private set; }
        
        /// 表示する情報
        public string info{ get; private set; }

        public void Initialize(Texture2D a_texture, Buff a_buff, string a_info)
        {
            GetComponent<RawImage>().texture = a_texture;
            // The label is found under the name ValueText, and it is looked up again on every
            // call.
            Text text = ComponentExtensions.FindDeep(transform, "ValueText", true).GetComponent<Text>();
            // A positive value shows as a percentage unless ability_kind is 20, so value 15 shows
            // 15%. Otherwise a positive count shows as a plain number, and with neither the label
            // is hidden.
            if(a_buff.value > 0f && a_buff.ability_kind != 20)
            {
                text.enabled = true;
                text.text = a_buff.value.ToString() + "%";
            }
            else if (a_buff.count > 0f)
            {
                text.text = a_buff.count.ToString();
            }
            else
            {
                text.enabled = false;
            }
            buff = a_buff;
            info = a_info;
        }

        /// <summary>
        /// The given Buff is not stored, so buff and info keep the values from the last Initialize.
        /// </summary>
        public void UpdateBuffValue(Buff buff)
        {
            Text text = ComponentExtensions.FindDeep(transform, "ValueText", true).GetComponent<Text>();
            if(buff.value > 0f && buff.ability_kind != 20)
            {
                text.enabled = true;
                text.text = buff.value.ToString() + "%";
            }
            else if(buff.count > 0f)
            {
                text.enabled = true;
                text.text = buff.count.ToString();
            }
            else
            {
                text.enabled = false;
            }
        }

        public void UpdateBuffTexture(Texture2D a_texture)
        {
            GetComponent<RawImage>().texture = a_texture;
        }
        
        void OnDestroy()
        {
            // Drops the texture reference when the icon object is destroyed.
            GetComponent<RawImage>().texture = null;
        }

        public BattleBuffIcon Clone()
        {
            return (BattleBuffIcon)this.MemberwiseClone();
        }
    }
}
