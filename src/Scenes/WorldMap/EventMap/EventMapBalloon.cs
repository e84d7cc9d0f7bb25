/*
 * Shows a popup list of open events, led by a sub-story banner and a speedrun banner, and routes a
 * tap on an event to the matching scene or menu. The list is built on the first open only. Later
 * opens just update the stored kind, code and handler and reshow the popup. Dispose destroys the
 * items and clears the opened flag so the next open rebuilds the list. A tap on an event of the
 * same kind as the opener goes to the handler, while other kinds are loaded directly.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Matching;

namespace Scenes.WorldMap.EventMap
{
    public class EventMapBalloon : MonoBehaviour
    {
        #region Serialize Field

        [SerializeField]
        Transform _listItemParent;

        [SerializeField]
        GameObject _eventListItemPrefab;

        [SerializeField]
        RectTransform _scrollViewRt;

        [SerializeField]
        GameObject _speedrunBanner;

        [SerializeField]
        GameObject _subStoryBanner;


        #endregion Serialize Field

        #region Private Field

        private int _kind;

        private int _kind_code;

        bool isOpened = false;

        /// <summary>
        /// This is the upper bound for the scroll view height. It drops to 442 when the scroll view
        /// is mirrored.
        /// </summary>
        private float maxScale = 550f;

        private Action<EventMasterVO> _onClick;

        #endregion Private Field

        #region Public Method

        /// <summary>
        ///     バルーンを開く
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="kind_code"></param>
        /// <param name="onClick"></param>
        public void OpenBalloon(int kind = -1, int kind_code = -1, Action<EventMasterVO> onClick = null)
        {
            _kind = kind;
            _kind_code = kind_code;
            _onClick = onClick;

            List<EventMasterVO> masters = App.core.eventMasterDic.Values.Where(master => master.isOpen).ToList();

            gameObject.SetActive(true);

            // Once built, the list is not refreshed on later opens, even if the set of open events
            // has changed, until Dispose resets this flag.
            if (isOpened)
                return;

            isOpened = true;

            if (_scrollViewRt.localScale.x < 0)
            {
                maxScale = 442f;
            }

            CreateOpenEventListItem(masters);
        }

        public void CloseBalloon()
        {
            gameObject.SetActive(false);
        }

        #endregion Public Method

        #region Private Method

        /// <summary>
        ///     開いているイベントのリストを作成
        /// </summary>
        /// <param name="masters"></param>
        private void CreateOpenEventListItem(List<EventMasterVO> masters)
        {
            // The row count works out to ceil((count + 2) / 2), with the +2 covering the two
            // banners. For example, 3 events give 5, which stays 5 and becomes 5 - 2 = 3. 4 events
            // give 6, then 5, then 3.
            int maxCount = masters.Count + 2;
            if (maxCount % 2 == 0)
                maxCount -= 1;

            maxCount -= maxCount / 2;

            // For 3 rows this is 100 + 312 + 30 = 442, and the result is then capped at maxScale.
            var maxHeight = 100f + (104f * maxCount) + ((maxCount - 1) * 15f);

            if (maxHeight > maxScale)
                maxHeight = maxScale;

            _scrollViewRt.sizeDelta = new Vector2(_scrollViewRt.sizeDelta.x, maxHeight);


            // サブストーリを生成
            var subStoryInstance = Instantiate(_subStoryBanner).GetComponent<Button>();
            subStoryInstance.onClick.AddListener(SceneLoader.Instance.mainOverlay.OpenSubStoryMenuScreen);
            subStoryInstance.transform.SetParent(_listItemParent, false);

            // スピードラン生成
            var speedrunInstance = Instantiate(_speedrunBanner).GetComponent<Button>();
            speedrunInstance.onClick.AddListener(SceneLoader.Instance.mainOverlay.OnClickSpeedRunButton);
            speedrunInstance.transform.SetParent(_listItemParent, false);


            // The last OrderBy sets the primary key, so items are laid out by position.
            masters = masters.OrderBy(vo => vo.code).OrderBy(vo => vo.position).ToList();

            foreach (var master in masters)
            {
                var eventListItem = Instantiate(_eventListItemPrefab).GetComponent<EventListItem>();
                eventListItem.Initialize(master, OnClickEventListItem);
                eventListItem.transform.SetParent(_listItemParent, false);
            }
        }

        private void OnClickEventListItem(EventMasterVO master)
        {
            // The opener's own kind is handled by its handler rather than by loading a scene. The
            // handler is called and the popup closed only when a different entry is picked. Event
            // maps are compared by code and towers by kind_code, since && binds tighter than ||.
            // For any other matching kind nothing happens.
            if (_kind == master.kind)
            {
                if (_onClick != null)
                {
                    if (master.kind == (int)EventMasterVO.KIND.EVENTMAP
                        && _kind_code != master.code
                        || master.kind == (int)EventMasterVO.KIND.TOWERMAP
                        && _kind_code != master.kind_code)
                    {
                        CloseBalloon();
                        _onClick(master);
                    }
                }

                return;
            }

            switch (master.kind)
            {
                // イベントマップ
                case (int)EventMasterVO.KIND.EVENTMAP:
                    EventMapSceneController.Load(master.code);
                    break;

                // レイド
                case (int)EventMasterVO.KIND.RAID:
                    SceneLoader.Instance.mainOverlay.OpenRaidMenuScreen(
                        RaidMenuScreen.Menu.NORMAL_BOSS_LIST,
                        master.kind_code,
                        RaidMasterVO.Difficulty.EASY);
                    break;

                // タワー
                case (int)EventMasterVO.KIND.TOWERMAP:
                    var floor = master.kind_code;
                    TowerMapSceneController.Load(code: floor);
                    break;
            }
        }

        #endregion Private Method

        #region IDisposable Member

        public void Dispose()
        {
            // Unity's Destroy takes effect at the end of the frame, so the children can still be
            // walked while being destroyed. The banners are removed too.
            foreach (var item in _listItemParent)
            {
                var t = ((Transform)item);
                var itemComp = t.GetComponent<EventListItem>();
                if (itemComp != null)
                    itemComp.Dispose();

                Destroy(t.gameObject);
            }

            CloseBalloon();

            // Clearing the flag makes the next OpenBalloon rebuild the list from current data.
            isOpened = false;
        }

        #endregion IDisposable Member
    }
}
