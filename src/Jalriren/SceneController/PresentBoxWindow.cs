/*
 * Shows the player's pending presents from App.core.presentVOs and, on a second tab, a history of
 * received presents fetched from the server. Initialize must run first: it picks the character,
 * starts the history request, draws the pending list and queues a voice-and-face cut-in for after
 * the window opens. UpdateScrollView turns each PresentVO into a row item whose callback, fired by
 * the row after a single receive, opens a reward window, redraws the list and adds the present's
 * value to the player's totals through AddPresents. listType decides which scroll view a redraw
 * fills, and _presentBoxNum records a pending count so the history is only fetched again after
 * that count changes.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;

namespace Jalriren.SceneController
{
    public class PresentBoxWindow : WindowBase
    {
        #region Inspector

        [SerializeField]
        CutInOut _faceSceneCutInOut;
        [SerializeField]
        CutInOut _rankUpFaceSceneCutInOut;
        [SerializeField]
        Text _presentAllNum;
        [SerializeField]
        GameObject _presentNumGO;
        [SerializeField]
        GameObject _nonPresentTextGO;
        [SerializeField]
        GameObject _receiveAllButtonGO;
        [SerializeField]
        PresentBoxScrollView _scrollView;
        [SerializeField]
        PresentBoxScrollView _receivedPresentScrollView;
        [SerializeField]
        GameObject _presentBoxContenaGO;
        [SerializeField]
        GameObject _receiveLogContenaGO;
        [SerializeField]
        RankUpEffectManager _rankUpEffectManager;
        #endregion

        /// <summary>
        /// Selects which of the two scroll views UpdateScrollView fills; the buttons change it when
        /// switching tabs.
        /// </summary>
        enum ListType { PresentList, ReceivedPresentList };
        /// <summary>
        /// Cached history, replaced as a whole by each server reply and shown again without a
        /// request while the pending count is unchanged.
        /// </summary>
        List<PresentVO> _receivedPresentBox = new List<PresentVO>();
        /// <summary>
        /// Pending-present count at the last history request; a different count later means
        /// presents were received since, so the history is fetched again.
        /// </summary>
        int _presentBoxNum;

        ListType listType;

        #region override

        /// <summary>
        /// Tapping the modal background closes the window with the same face cut-in as the close
        /// button.
        /// </summary>
        public override Action onClickModal
        {
            get
            {
                return () => { AnimationClose(_faceSceneCutInOut); };
            }
        }

        #endregion

        /// <summary>
        /// Builds a new item list on every call, so rows never keep items from an earlier call;
        /// each item's callback captures its own PresentVO.
        /// </summary>
        void UpdateScrollView(List<PresentVO> presentVOs, bool fixPos = false)
        {

            List<PresentListItemVO> items = new List<PresentListItemVO>();

            foreach (PresentVO vo in presentVOs)
            {
                PresentListItemVO item = new PresentListItemVO();
                item.presentVO = vo;
                // The row uses this code to load the voice it plays after a receive.
                item.pickedNpcCode = _pickedNpc.code;
                // vos holds the presents just received and rankUped tells whether that receipt
                // raised the rank; the rank-up effect is handed to the reward window as its
                // callback, and the list is then redrawn from App.core.presentVOs before the
                // totals are updated.
                item.callBack = (List<PresentVO> vos, bool rankUped) => {
                    RewardWindow window = Instantiate(_rewardWindowPrefab).GetComponent<RewardWindow>();
                    window.Initialize(vo, () =>
                     {
                         RankUpCallback(rankUped);
                     });
                    WindowManager.OpenWithModal(window, true);
                    UpdateScrollView(App.core.presentVOs);
                    AddPresents(vos);
                };
                items.Add(item);
            }

            // Only the pending tab toggles the empty text and the receive-all button; the count
            // badge below is updated for either tab, so on the history tab it shows the history
            // count.
            switch (listType)
            {
                case ListType.PresentList:
                    _scrollView.Init(items, fixPos);
                    // With zero pending presents the empty text shows, and the receive-all button
                    // and count badge hide.
                    _nonPresentTextGO.SetActive(presentVOs.Count == 0);
                    _receiveAllButtonGO.SetActive(presentVOs.Count > 0);
                    break;
                case ListType.ReceivedPresentList:
                    _receivedPresentScrollView.Init(items, fixPos);
                    break;
            }

            _presentNumGO.SetActive(presentVOs.Count > 0);
            _presentAllNum.text = presentVOs.Count.ToString();
        }


        #region Initialize

        NpcMasterVO _pickedNpc;

        public void Initialize()
        {
            // Key 1 is taken as the picked character, so npcMasterDic must hold that key.
            _pickedNpc = App.core.npcMasterDic[1];
            listType = ListType.PresentList;

            // The history loads in the background. Opened before this reply arrives, it shows empty
            // until the reply fills it.
            App.proxy.presentBoxProxy.UpdateReceivedPresentList((List<PresentVO> receivedList) =>
                {
                    // Copies the reply into a new list before caching it.
                    _receivedPresentBox = new List<PresentVO>(receivedList);
                    // Redraws only if the history tab is already showing; otherwise the cache
                    // waits until the tab opens.
                    if (listType == ListType.ReceivedPresentList) UpdateScrollView(_receivedPresentBox, true);
                });

            // Baseline for UpdateReceivedPresentBox, matching the history request just sent.
            _presentBoxNum = App.core.presentVOs.Count;
            UpdateScrollView(App.core.presentVOs);

            // The count is read when the window finishes opening, not when Initialize runs.
            onAfterOpen += () =>
            {
                OnAfterOpen(App.core.presentVOs.Count);
            };
        }

        void OnAfterOpen(int presentCount)
        {

            int commentCategory = 16;
            int npcID = _pickedNpc.code;
            // Loads a voice line and the character's face prefab together; the face is placed
            // under the cut-in and faded in to a fixed position.
            VoiceMasterVO.LoadVoiceAndNpcGameObject(commentCategory, 0, npcID, 2, delegate(VoiceMasterVO voice, GameObject npcPrefab)
            {
                GameObject face = Instantiate(npcPrefab);
                face.transform.SetParent(_faceSceneCutInOut.transform, false);
                // Turns off raycasts on the face images so they don't catch taps meant for the
                // window.
                foreach (Image raycastImage in face.GetComponentsInChildren<Image>())
                {
                    raycastImage.raycastTarget = false;
                }
                _faceSceneCutInOut.StartFadeIn(0.4f, new Vector2(-418.0f, -228.0f), false);

                // The voice plays only when there is at least one pending present; the face shows
                // either way.
                if (presentCount > 0)
                {
                    SoundManager.Instance.PlayVoice(voice.voice_path);
                }
            }, null, false);
        }

        #endregion

        public void OnClickReceiveAllButton()
        {
            // Keeps the list reference from before the request so the ids still pending in the
            // reply can be subtracted from it.
            var prePresentVOs = App.core.presentVOs;
            App.proxy.presentBoxProxy.ReceiveAllPresent ((List<PresentVO> remainPresentVOs, bool rankUped) => {

                // Example: before the request the ids are {1, 2, 3}; the server leaves {3}, so
                // presents 1 and 2 count as received.
                var remainIds = remainPresentVOs.Select(a => a.id).ToList();
                List<PresentVO> receivedVOs = prePresentVOs.Where(a => remainIds.Contains(a.id) == false).ToList();
                bool received = !(receivedVOs.Count == 0);

                // Totals are updated before the voice loads, so they don't wait on it.
                AddPresents(receivedVOs);

                VoiceMasterVO.LoadVoice(17, 0, _pickedNpc.code, voice => {
                    SoundManager.Instance.PlayVoice(voice.voice_path);
                    
                    // With nothing received, a notice says no presents could be received instead
                    // of showing a rewards window.
                    if (received) {
                        RewardsWindow window = Instantiate (_rewardsWindowPrefab).GetComponent<RewardsWindow> ();
                        window.Initialize (receivedVOs, () => {
                            RankUpCallback(rankUped);
                        });
                        WindowManager.OpenWithModal (window, true);
                    } else {
                        WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "受取可能な贈り物がありませんでした。", null, "閉じる"), true);
                    }
                    // The list is redrawn only after the voice has loaded.
                    UpdateScrollView(App.core.presentVOs, true);

                }, true);
            });
        }

        /// <summary>
        /// Switches to the history tab; the data comes from the cache or a new request.
        /// </summary>
        public void OnClickReceivePresentHistoryButton()
        {
            _presentBoxContenaGO.SetActive(false);
            _receiveLogContenaGO.SetActive(true);
            listType =  ListType.ReceivedPresentList;
            UpdateReceivedPresentBox();
        }

        /// <summary>
        /// Refetches only when the pending count differs from the baseline. Example: the window
        /// opened with 5 presents and 2 were received, so 3 differs from 5; a request goes out and
        /// the baseline becomes 3 at once. Until the reply arrives, the history view is not
        /// redrawn.
        /// </summary>
        void UpdateReceivedPresentBox ()
        {
            if (_presentBoxNum != App.core.presentVOs.Count) {
                App.proxy.presentBoxProxy.UpdateReceivedPresentList ((List<PresentVO> receivedList) => {
                    _receivedPresentBox = new List<PresentVO> (receivedList);
                    UpdateScrollView (_receivedPresentBox, true);
                });
                _presentBoxNum = App.core.presentVOs.Count;
            } else {
                UpdateScrollView (_receivedPresentBox, true);
            }
        }

        /// <summary>
        /// Returns to the pending tab and redraws it from the current App.core.presentVOs.
        /// </summary>
        public void OnClickBackButton()
        {
            _presentBoxContenaGO.SetActive(true);
            _receiveLogContenaGO.SetActive(false);
            listType = ListType.PresentList;
            UpdateScrollView(App.core.presentVOs, true);
        }

		/// <summary>
		/// Prefabs for the reward window after one present and after a receive-all.
		/// </summary>
		[SerializeField] GameObject 		_rewardWindowPrefab;
		[SerializeField] GameObject 		_rewardsWindowPrefab;

        public void RankUpCallback(bool rankUped)
        {
            if (rankUped)
            {
                // Plays the rank-up effect on its own cut-in; without a rank-up nothing happens.
                _rankUpEffectManager.RankUp(_rankUpFaceSceneCutInOut, null);
            }
        }

        /// <summary>
        /// Adds each present's attach_num to the local player totals by its item kind: 6 adds
        /// money, 3 adds points, 4 adds AP, and kind 5 or any other kind changes nothing here.
        /// Example: a kind 6 present with attach_num 100 adds 100 money. CheckLimitOver runs after
        /// every present, and itemMasters must hold each attach_code.
        /// </summary>
        public void AddPresents(List<PresentVO> presentVOs)
        {
            foreach (PresentVO vo in presentVOs)
            {

                ItemMasterVO vo_item = App.core.itemMasters[vo.attach_code];
                switch (vo_item.kind)
                {
                    case 6:
                        App.core.playerVO.money += vo.attach_num;
                        break;
                    case 3:
                        App.core.playerVO.point += vo.attach_num;
                        break;
                    case 4:
                        App.core.playerVO.ap += vo.attach_num;
                        break;
                    case 5:
                        break;
                    default:
                        break;
                }
                App.core.playerVO.CheckLimitOver();
            }
        }

        public void OnClickCloseButton()
        {
            AnimationClose(_faceSceneCutInOut);
        }

        /// <summary>
        /// Runs the base cleanup, then destroys the window's GameObject.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }

}
