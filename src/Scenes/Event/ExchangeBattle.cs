/*
 * Shows one reward step of the event as a small battle: a text goal, a progress gauge and counter,
 * the reward icon, a UI copy of the enemy built from its sprite asset, and a character that walks
 * or celebrates. Initialize fills everything from a TanabataRewardVO and the current count.
 * OnClickShotBeam plays the attack, removes the enemy, asks the server for the reward, and calls
 * the supplied changeReward callback when the confirm window closes. SetEnemyChip turns each
 * SpriteRenderer of the enemy asset into an Image child of _enemyChipParent, then the parts are
 * recentered as one group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Jalriren.Core;
using Jalriren.Proxy;
using Jalriren.Sound;
using Jalriren.SceneController;
using Jalriren.SwfMovieClip;
using Jalriren.VO;
using Scenes.Shared;
using System;
using Jalriren.UI;

namespace Scenes.Event
{
    public class ExchangeBattle : MonoBehaviour
    {
        // コンポーネント

        [SerializeField]
        private Text _propauseText;

        [SerializeField]
        private Text _rewardText;

        [SerializeField]
        private RawImage _rewardIcon;

        [SerializeField]
        private Text _rewardNum;

        [SerializeField]
        private Text _medalText;

        [SerializeField]
        private Image _gauge;

        [SerializeField]
        private Button _shotButton;

        [SerializeField]
        private AvatarIcon _avatarIcon;

        [SerializeField]
        private GameObject _sendItemWindow;

        [SerializeField]
        private ShikihimeMovieClip _mc;

        [SerializeField]
        private GameObject _beautyBeamEffect;

        [SerializeField]
        private SEData _beamSound;

        [SerializeField]
        private GameObject _enemyPartsPrefab;

        /// <summary>
        /// Every child here is treated as an enemy part when the bounding box is computed; the
        /// children are cleared before each rebuild and on defeat.
        /// </summary>
        [SerializeField]
        private Transform _enemyChipParent;

        [SerializeField]
        private GameObject _bossDefeatEffect;

        [SerializeField]
        private GameObject _endStamp;

        /// <summary>
        /// Passed on to the confirm window and the send window, so closing either lets the owner
        /// refresh this step.
        /// </summary>
        private Action _changeReward;
        /// <summary>
        /// Kept for OnClickShotBeam, which looks the enemy and item names up again after the reward
        /// reply.
        /// </summary>
        private TanabataRewardVO _rewardVO;

        //　初期化　///////////////////////////////////////

        public void Initialize(TanabataRewardVO reward, int num, Action changeReward, bool isEndReward)
        {
            _changeReward = changeReward;
            _rewardVO = reward;

            EnemyUnitMasterVO enemyUnitMasterVO = MasterVO.Instance.EnemyUnitMasterDic[reward.enemyCode];
            _propauseText.text = "慈愛を" + reward.borderNum + "個集めて" + enemyUnitMasterVO.name + "を討伐！";

            ItemMasterVO itemMasterVO = MasterVO.Instance.ItemMasterDic[reward.rewardItemCode];
            _rewardText.text = "達成報酬：" + itemMasterVO.name;

            // Avatar rewards use the AvatarIcon component; any other item loads its icon texture
            // asynchronously, so the RawImage stays empty until the bundle arrives.
            if (itemMasterVO.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR)
            {
                _rewardIcon.gameObject.SetActive(false);
                _avatarIcon.gameObject.SetActive(true);
                _avatarIcon.Initialize(itemMasterVO);
            }
            else
            {
                _rewardIcon.gameObject.SetActive(true);
                _avatarIcon.gameObject.SetActive(false);
                SceneLoader.Instance.LoadAssetBundleAsync(itemMasterVO.asset_bundle_icon_path, (asset) =>
                {
                    _rewardIcon.texture = asset as Texture2D;
                });
            }

            _rewardNum.text = reward.itemNum.ToString();

            _medalText.text = num + "/" + reward.borderNum;

            // The counter text is uncapped but the fill ratio is capped at 1: num 30 with
            // borderNum 20 shows 30/20 and a full gauge, while 5 of 20 gives 0.25.
            float value = (float)num / reward.borderNum;
            if (value > 1) value = 1;
            _gauge.fillAmount = value;

            // Old parts are cleared before the asynchronous rebuild adds the new enemy's parts.
            if (_enemyChipParent.childCount > 0)
            {
                _enemyChipParent.DestroyAllChild();
            }
            SetEnemyChip(enemyUnitMasterVO);

            // 報酬を受け取った後のスタンプ

            if (isEndReward)
            {
                _endStamp.SetActive(true);
            }
            else
            {
                _endStamp.SetActive(false);
            }

            // キャラクター

            _mc.transform.DestroyAllChild();

            // The character always comes from master entry 602, whatever the reward.
            ShikihimeMasterVO shikihimeMasterVO = MasterVO.Instance.ShikihimeMasterDic[602];
            SceneLoader.Instance.LoadAssetBundleAsync(shikihimeMasterVO.chip_path, (asset) =>
            {
                var mcAsset = (asset as GameObject).GetComponent<MovieClipAsset>();
                _mc.Clear();
                _mc.Initialize(mcAsset);

                // A step that has already been rewarded shows the win animation; an open step
                // shows walking.
                if (!isEndReward)
                {
                    _mc.GotoAndPlay("walk_f");
                }
                else
                {
                    _mc.GotoAndPlay("win_f");
                }

                _mc.GetRectTransform().localScale = new Vector3(2.0f, 2.0f, 1f);
            });

            // 達成報酬専用ボタン

            if (num >= reward.borderNum && !isEndReward)
            {
                // Enabled only when the count has reached borderNum and the step is not yet
                // claimed; every other case leaves the button off.
                _shotButton.interactable = true;
            }
            else
            {
                _shotButton.interactable = false;
            }
        }

        //　ビーム発射　///////////////////////////////////////

        /// <summary>
        /// _shotButtonにアタッチ
        /// </summary>
        public void OnClickShotBeam()
        {
            // Disabled first so repeated taps during the animation chain do not start it again.
            _shotButton.interactable = false;
            PlayBeamSound();
            PlayBeamEffect();

            // Each stage waits for the previous animation's completion callback: attack, then the
            // enemy parts are replaced by the defeat effect, then the win animation, then the
            // server call. The confirm window appears only after the server reply.
            _mc.GotoAndPlay("attack_f", false, 1.0f, () =>
            {
                _enemyChipParent.DestroyAllChild();
                Instantiate(_bossDefeatEffect, _enemyChipParent);

                _mc.GotoAndPlay("win_f", false, 1.0f, () =>
                {
                    App.proxy.tanabataProxy.GetReward(() =>
                    {
                        EnemyUnitMasterVO enemyUnitMasterVO = MasterVO.Instance.EnemyUnitMasterDic[_rewardVO.enemyCode];
                        ItemMasterVO itemMasterVO = MasterVO.Instance.ItemMasterDic[_rewardVO.rewardItemCode];
                        var confirmWin = ConfirmWindow.Build("確認", enemyUnitMasterVO.name + "を討伐した報酬に\n" + itemMasterVO.name + "をもらいました", _changeReward, "閉じる");
                        WindowManager.OpenWithModal(confirmWin);
                    });
                });
            });
        }

        private void PlayBeamSound()
        {
            SEPlayer sePlayer = SoundManager.Instance.sePlayer;
            // Registers the clip once, keyed by its name, and then plays it by that name.
            if (!sePlayer.IsLoaded(_beamSound.audioClip.name))
            {
                sePlayer.AddSoundData(_beamSound);
            }
            sePlayer.Play(_beamSound.audioClip.name);
        }

        private void PlayBeamEffect()
        {
            // The effect is parented to the character so it follows it.
            Instantiate(_beautyBeamEffect, _mc.transform);
        }

        //　敵設定　////////////////////////////////////////////

        private void SetEnemyChip(EnemyUnitMasterVO enemyUnitMasterVO)
        {
            // Reads the loaded asset's transforms directly without instantiating it. sizeScale
            // turns world units into UI units: a root x scale of 0.5 and a Base x scale of 2 give
            // 0.5 * 2 * 100 = 100, so a sprite 1.2 by 0.8 units becomes a 120 by 80 image.
            SceneLoader.Instance.LoadAssetBundleAsync(enemyUnitMasterVO.chip_path, (asset) =>
            {
                var transform = (asset as GameObject).transform;
                var parentTransform = transform.FindDeep("Base");
                var parentTransformLocalScale = parentTransform.transform.localScale;
                var sizeScale = transform.localScale.x * parentTransformLocalScale.x * 100.0f;

                var srs = parentTransform.transform.GetComponentsInChildren<SpriteRenderer>();
                // Sorted by sortingOrder so that later siblings, which draw on top in UI, match
                // the sprites' draw order.
                var sortedSrs = srs.OrderBy(sr => sr.sortingOrder);

                foreach (var sr in sortedSrs)
                {
                    // Parts without a sprite, and any part named Shadow, are not copied.
                    if (sr.sprite == null || sr.name == "Shadow") continue;

                    var chip = Instantiate(_enemyPartsPrefab).transform as RectTransform;
                    chip.SetParent(_enemyChipParent, false);
                    chip.localRotation = sr.transform.localRotation;

                    var img = chip.GetComponent<Image>();
                    img.sprite = sr.sprite;
                    chip.sizeDelta = sr.sprite.bounds.size * sizeScale;

                    var flipXScale = 1.0f;
                    var flipYScale = 1.0f;
                    // A sprite flip becomes a negative UI scale on that axis.
                    if (sr.flipX) flipXScale = -1.0f;
                    if (sr.flipY) flipYScale = -1.0f;
                    var srLocalScale = sr.transform.localScale;

                    chip.localScale = new Vector3(srLocalScale.x * flipXScale, srLocalScale.y * flipYScale);
                    // The sprite pivot is in pixels; dividing by the rect size gives the
                    // normalized UI pivot, so pivot (32, 0) in a 64 by 64 rect becomes (0.5, 0).
                    chip.pivot = new Vector2(sr.sprite.pivot.x / sr.sprite.rect.width, sr.sprite.pivot.y / sr.sprite.rect.height);
                    chip.anchoredPosition = sr.transform.localPosition * sizeScale;

                    // Parts nested under another child of Base also get that parent's offset; only
                    // one extra level is added.
                    if (!(sr.transform.parent.gameObject.name == "Base"))
                    {
                        var parentTr = sr.transform.parent;
                        chip.anchoredPosition += sizeScale * new Vector2(parentTr.transform.localPosition.x, parentTr.transform.localPosition.y);
                    }
                }

                // Target point for the recentered parts: the root and Base offsets converted to UI
                // units.
                var parentPos = (transform.localPosition + parentTransform.transform.localPosition) * sizeScale;
                CheckAndFixEnemyChipPos(parentPos);
            });
        }

        /// <summary>
        /// Computes the bounding box of all parts from anchoredPosition, sizeDelta and pivot, then
        /// shifts every part so the box center lands on parentPos.
        /// </summary>
        private void CheckAndFixEnemyChipPos(Vector3 parentPos)
        {
            List<float> rightEdges = new List<float>();
            List<float> topEdges = new List<float>();
            List<float> bottomEdges = new List<float>();
            List<float> leftEdges = new List<float>();

            foreach (Transform tr in _enemyChipParent.transform)
            {
                RectTransform rtr = tr as RectTransform;
                // For a part at x 10 with width 40 and pivot 0.5, the left edge is -10 and the
                // right edge is 30.
                rightEdges.Add(rtr.anchoredPosition.x + rtr.sizeDelta.x * (1.0f - rtr.pivot.x));
                topEdges.Add(rtr.anchoredPosition.y + rtr.sizeDelta.y * (1.0f - rtr.pivot.y));
                bottomEdges.Add(rtr.anchoredPosition.y - rtr.sizeDelta.y * rtr.pivot.y);
                leftEdges.Add(rtr.anchoredPosition.x - rtr.sizeDelta.x * rtr.pivot.x);
            }

            // If the parts span x from -10 to 50, centerX is 20, and each part then moves by
            // parentPos.x - 20.
            float centerX = (rightEdges.Max(a => a) + leftEdges.Min(a => a)) * 0.5f;
            float centerY = (topEdges.Max(a => a) + bottomEdges.Min(a => a)) * 0.5f;

            foreach (Transform tr in _enemyChipParent.transform)
            {
                RectTransform rtr = tr as RectTransform;
                rtr.anchoredPosition = new Vector2(rtr.anchoredPosition.x - centerX + parentPos.x, rtr.anchoredPosition.y - centerY + parentPos.y);
            }
        }

        //　画面を開く *ボタンの設置*  ////////////////////////////////////

        /// <summary>
        /// 「慈愛を変換する」ボタンにアタッチ
        /// </summary>
        public void OnClickExChangeBeauty()
        {
            // Opens the send window with the same refresh callback.
            var sageItemWin = Instantiate(_sendItemWindow).GetComponent<TanabataSendItemWindow>();
            sageItemWin.Initialize(_changeReward);
            WindowManager.OpenWithModal(sageItemWin);
        }
    }
}
