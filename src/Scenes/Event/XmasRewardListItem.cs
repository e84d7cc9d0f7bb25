/*
 * Renders one reward tier: its target count, the names and counts of the reward items, an icon for
 * the first reward item, and a status label. The status compares the current total with the tier's
 * borderNum and with the earlier total.
 */
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;
using Jalriren.VO;
using Jalriren.Core;

namespace Scenes.Event
{
    public class XmasRewardListItem : MonoBehaviour
    {
        [SerializeField] private Text _statusText;
        [SerializeField] private Text _purposeText;
        [SerializeField] private Text _rewardText;
        [SerializeField] private RawImage _itemIcon;
        [SerializeField] private AvatarIcon _avatarIcon;
        [SerializeField] private Text _rewardNum;
        [SerializeField] private GameObject _modal;
        [SerializeField] private GameObject _success;
        
        public void Initialize(int defeatNum, int beforeDefeatNum, EventRewardVO reward, bool isSolo = false)
        {
            _purposeText.text = "全体で鳥の丸焼きの総取得数" + reward.borderNum.ToString("#,0") + "個！";

            var rewardTxt = "報酬：";
            foreach (var rewardItem in reward.rewardItemList)
            {
                // ItemMasterDic is indexed directly, so an unknown item code throws
                // KeyNotFoundException.
                var item = MasterVO.Instance.ItemMasterDic[rewardItem.itemCode];
                rewardTxt += item.name + rewardItem.num + "個 ";
            }
            _rewardText.text = rewardTxt;
            // The count and the icon come only from the first reward item, so rewardItemList must
            // not be empty.
            _rewardNum.text = reward.rewardItemList[0].num.ToString();
            var itemMaster = Jalriren.VO.MasterVO.Instance.ItemMasterDic[reward.rewardItemList[0].itemCode];
            // Avatar items show an avatar icon in place of a loaded texture.
            if (itemMaster.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR)
            {
                _itemIcon.gameObject.SetActive(false);
                _avatarIcon.gameObject.SetActive(true);
                _avatarIcon.Initialize(itemMaster);
            }
            else
            {
                _itemIcon.gameObject.SetActive(true);
                _avatarIcon.gameObject.SetActive(false);
                // The texture is assigned whenever the asset bundle finishes loading, after this
                // method has already returned.
                SceneLoader.Instance.LoadAssetBundleAsync(itemMaster.asset_bundle_icon_path, (asset) =>
                {
                    _itemIcon.texture = (Texture2D) asset;
                });
            }

            // Example with borderNum 30000: a total of 20000 after 10000 before shows 挑戦中！; the
            // same 20000 after 25000 before shows 未達成 and the modal; a total of 30000 or more
            // shows 達成済み and the success mark.
            if (defeatNum < reward.borderNum)
            {
                if(beforeDefeatNum <= defeatNum) _statusText.text = "挑戦中！";
                else
                {
                    _statusText.text = "未達成";
                    _modal.SetActive(true);
                }
            }
            else
            {
                _statusText.text = "達成済み";
                _success.SetActive(true);
            }
        }
    }
}
