/*
 * Lists several rewards at once. Each overload, for quests, presents or bingo results, merges
 * entries that share an item code into one entry with a summed amount. It then instantiates one
 * RewardImage tile per merged entry under _content, in first-seen order. The quest overload sums
 * into fresh copies. The present and bingo overloads keep the first entry for each code and add
 * later amounts into it, so those caller objects end up holding the totals. Closing works the same
 * way as in RewardWindow.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class RewardsWindow : WindowBase
    {
        [SerializeField] private Text _rewardTitleText;
        [SerializeField] private Text _confirmText;
        [SerializeField] private GameObject _rewardImagePrefab;
        [SerializeField] private Transform _content;
        private Action _callback;

        public override Action onClickModal 
        { 
            get 
            {
                return () =>
                {
                    OnClickCloseButton();
                };
            } 
        }

        public void Initialize(List<QuestMasterVO> questMasterVOList, Action callback = null)
        {
            _rewardTitleText.text = "実績確認";
            _confirmText.text = "下記の報酬を一括で受け取りました";
            _callback = callback;

            List<QuestMasterVO> qList = new List<QuestMasterVO>();

            foreach (QuestMasterVO vo in questMasterVOList)
            {
                // This is a linear search over the merged list. Rewards 7x2, 3x5 and 7x1 give the
                // tiles 7:3 and 3:5.
                QuestMasterVO listvo = qList.Find((a)=>a.reward_item_code == vo.reward_item_code);

                if(listvo == null)
                {
                    // A tile of its own, so summing leaves the cached quest master as it is.
                    qList.Add(new QuestMasterVO { reward_item_code = vo.reward_item_code, reward_item_amount = vo.reward_item_amount });
                }
                else 
                {
                    listvo.reward_item_amount += vo.reward_item_amount;
                }
            }


            foreach (QuestMasterVO vo in qList)
            {
                // Instantiate copies the prefab's active state, so the clone is switched on
                // explicitly.
                GameObject rewardImageGO = Instantiate(_rewardImagePrefab);
                rewardImageGO.SetActive(true);
                rewardImageGO.GetComponent<RewardImage>().Initialize(App.core.itemMasters[vo.reward_item_code]);

                // The count goes into the tile's "NumText" child, which the prefab must contain
                // with a Text component.
                rewardImageGO.transform.FindDeep("NumText").GetComponent<Text>().text = vo.reward_item_amount.ToString();
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position.
                rewardImageGO.transform.SetParent(_content, false);
            }
        }


        public void Initialize(List<PresentVO> presentVOList, Action callback = null)
        {
            _rewardTitleText.text = "贈り物確認";
            _confirmText.text = "下記の贈り物を一括で受け取りました";
            _callback = callback;

            List<PresentVO> pList = new List<PresentVO>();

            foreach (PresentVO vo in presentVOList)
            {
                PresentVO listvo = pList.Find((a) => a.itemVO.item_code == vo.itemVO.item_code);

                if (listvo == null)
                {
                    // The caller's PresentVO is kept by reference, so later duplicates raise its
                    // attach_num.
                    pList.Add(vo);
                }
                else
                {
                    listvo.attach_num += vo.attach_num;
                }
            }

            foreach (PresentVO vo in pList)
            {
                GameObject rewardImageGO = Instantiate(_rewardImagePrefab);
                rewardImageGO.SetActive(true);
                rewardImageGO.GetComponent<RewardImage>().Initialize(vo.itemVO.master);

                rewardImageGO.transform.FindDeep("NumText").GetComponent<Text>().text = vo.attach_num.ToString();
                rewardImageGO.transform.SetParent(_content, false);
            }
        }

        /// <summary>
        /// isComplete changes only the title; the merging and tiles are the same either way.
        /// </summary>
        public void Initialize(List<BingoResultItemVO> bingoResultItemList, bool isComplete, Action callback = null)
        {
            if (isComplete)
            {
                _rewardTitleText.text = "ビンゴ全達成報酬確認";
            }
            else
            {
                _rewardTitleText.text = "ビンゴ報酬確認";
            }

            _confirmText.text = "下記の報酬が贈り物に送られました";
            _callback = callback;

            List<BingoResultItemVO> bList = new List<BingoResultItemVO>();

            foreach (BingoResultItemVO vo in bingoResultItemList)
            {
                BingoResultItemVO listvo = bList.Find((a) => a.item_code == vo.item_code);

                if (listvo == null)
                {
                    // As with presents, the first result for an item code is kept by reference and
                    // its amount grows.
                    bList.Add(vo);
                }
                else
                {
                    listvo.amount += vo.amount;
                }
            }


            foreach (BingoResultItemVO vo in bList)
            {
                GameObject rewardImageGO = Instantiate(_rewardImagePrefab);
                rewardImageGO.SetActive(true);
                rewardImageGO.GetComponent<RewardImage>().Initialize(vo.itemMaster);

                rewardImageGO.transform.FindDeep("NumText").GetComponent<Text>().text = vo.amount.ToString();
                rewardImageGO.transform.SetParent(_content, false);
            }
        }

        public void OnClickCloseButton()
        {
            if (_callback != null)
            {
                _callback();
            }

            // The callback runs first, then the close animation.
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            base.Dispose();
            // Destroyed on dispose, so tiles are never reused across openings.
            Destroy(base.gameObject);
        }
    }
}
