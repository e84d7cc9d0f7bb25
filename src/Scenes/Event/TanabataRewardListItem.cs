/*
 * Fills one row of the reward list: the goal text, enemy icon, reward name, count and icon, plus a
 * state marker. The row's index is compared with playerVO.vote_event_status, which GetReward
 * raises by one for each claimed step.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;

namespace Scenes.Event
{
    public class TanabataRewardListItem : MonoBehaviour
    {
        // コンポーネント

        [SerializeField]
        private Text _purposeText;

        [SerializeField]
        private Text _rewardText;

        [SerializeField]
        private EnemyUnitIcon _enemyIcon;

        [SerializeField]
        private RawImage _itemIcon;

        [SerializeField]
        private AvatarIcon _avatarIcon;

        [SerializeField]
        private Text _rewardNum;

        [SerializeField]
        private GameObject _modal;

        [SerializeField]
        private GameObject _success;

        [SerializeField]
        private GameObject _now;

        //　初期化　//////////////////////////////

        public void Initialize(int index, TanabataRewardVO reward)
        {
            // Uses the same goal text format as the battle view.
            EnemyUnitMasterVO enemyUnitMasterVO = MasterVO.Instance.EnemyUnitMasterDic[reward.enemyCode];
            _purposeText.text = "慈愛を" + reward.borderNum + "個集めて" + enemyUnitMasterVO.name + "を討伐！";

            _rewardNum.text = reward.itemNum.ToString();

            _enemyIcon.Initialize(enemyUnitMasterVO);

            ItemMasterVO itemMasterVO = MasterVO.Instance.ItemMasterDic[reward.rewardItemCode];
            _rewardText.text = "達成報酬：" + itemMasterVO.name;

            // Avatar rewards use AvatarIcon; other items load a texture asynchronously into the
            // RawImage.
            if (itemMasterVO.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR)
            {
                _itemIcon.gameObject.SetActive(false);
                _avatarIcon.gameObject.SetActive(true);
                _avatarIcon.Initialize(itemMasterVO);
            }
            else
            {
                _itemIcon.gameObject.SetActive(true);
                _avatarIcon.gameObject.SetActive(false);
                SceneLoader.Instance.LoadAssetBundleAsync(itemMasterVO.asset_bundle_icon_path, (asset) =>
                {
                    _itemIcon.texture = asset as Texture2D;
                });
            }

            // Exactly one marker shows: with status 2, rows 0 and 1 show success, row 2 shows now,
            // and rows 3 onward stay covered by the modal.
            int vote_event_status = App.core.playerVO.vote_event_status;
            _modal.SetActive(index > vote_event_status);
            _success.SetActive(index < vote_event_status);
            _now.SetActive(index == vote_event_status);
        }
    }
}
