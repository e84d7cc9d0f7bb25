/*
 * Keeps the on-screen room list in step with App.core.currentMatchingList. Initialize clears the
 * list, builds it once and hooks two faye proxy callbacks that rebuild from the current list.
 * Dispose unhooks those callbacks. Each update drops rooms excluded by FilterStatus or owned by
 * blocked players, then reuses or creates one RoomListItem per remaining room. Items whose room no
 * longer appears are marked dissolved rather than removed. Item clicks reach the callback passed
 * to Initialize through OnClickRoomList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;

namespace Scenes.Matching
{
    public class RoomListModule : MonoBehaviour
    {

        [SerializeField]
        private Transform _roomListParent = default;
        [SerializeField]
        private GameObject _roonListItemPrefab = default;
        [SerializeField]
        private GameObject _nonRoomGO = default;

        private Action<MatchingVO> _onClickRoomCallBack = null;

        private List<RoomListItem> _createdRoomListItem = new List<RoomListItem>();

        public void Initialize(Action<MatchingVO> onClickRoomCallBack)
        {
            _onClickRoomCallBack = onClickRoomCallBack;
            ClearRoomList();
            UpdateRoomList(App.core.currentMatchingList.ToList());
            // Both faye events trigger the same full refresh from the current matching list.
            App.proxy.fayeProxy.onRoomCountChange = () => UpdateRoomList(App.core.currentMatchingList.ToList());
            App.proxy.fayeProxy.onUpdateMember = () => UpdateRoomList(App.core.currentMatchingList.ToList());
        }

        private void UpdateRoomList(List<MatchingVO> matchingVOList)
        {
            // A room is dropped when either its raid code is in battleFilter or its difficulty is
            // in difficultFilter.
            matchingVOList = matchingVOList.Where(vo => !(SavableSingleton<FilterStatus>.Instance.battleFilter.Contains(vo.raid_code) || SavableSingleton<FilterStatus>.Instance.difficultFilter.Contains(vo.difficulty))).ToList();

            // Blocked owners are matched by the sender_id values in the player's blocked list.
            List<int> blocked_ids = App.core.playerVO.blocked_players.Select(a => a.sender_id).ToList();
            matchingVOList = matchingVOList.Where(vo => !blocked_ids.Contains(vo.owner_id)).ToList();

            foreach (MatchingVO matchingVO in matchingVOList)
            {
                UpdateRoom(matchingVO);
            }
            var updatedMatchingIDs = matchingVOList.Select(vo => vo.id);
            // Items are never removed here. Any item whose id is missing from the filtered list is
            // marked dissolved, including a room that is now hidden by a filter or a block.
            _createdRoomListItem.Where(a => !updatedMatchingIDs.Contains(a.matchingVO.id)).ForEach(a => a.SetDissolutionActive(true));

            // Because dissolved items stay in the list, the empty indicator shows only while no
            // item has been created.
            _nonRoomGO.SetActive(_createdRoomListItem.Count == 0);
        }

        private void UpdateRoom(MatchingVO matchingVO)
        {
            _nonRoomGO.SetActive(false);
            RoomListItem roomListItem = null;
            // Items are matched to rooms by matching id, so a room is updated in place instead of
            // duplicated.
            if (_createdRoomListItem.Exists(item => item.matchingVO.id == matchingVO.id))
            {
                roomListItem = _createdRoomListItem.FirstOrDefault(item => item.matchingVO.id == matchingVO.id);
                roomListItem.SetData(matchingVO);
            }
            else
            {
                roomListItem = GameObject.Instantiate(_roonListItemPrefab).GetComponent<RoomListItem>();
                roomListItem.Initialize(matchingVO, OnClickRoomList);
                roomListItem.transform.SetParent(_roomListParent, false);
                _createdRoomListItem.Add(roomListItem);
            }
            // Full only when member_count equals matching_player_max; for example, 3 of 3 is full.
            // Passing false also clears the dissolved overlay of a room that has reappeared.
            roomListItem.SetFullMemverActive(matchingVO.matching_player_max == matchingVO.member_count);

        }

        public void ClearRoomList()
        {
            // The list is emptied at once, while Unity destroys the child objects at the end of
            // the frame.
            _createdRoomListItem.Clear();
            foreach (Transform child in _roomListParent)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        private void OnClickRoomList(MatchingVO matchingVO)
        {
            if (_onClickRoomCallBack != null)
            {
                _onClickRoomCallBack.Invoke(matchingVO);
            }
        }

        /// <summary>
        /// Unhooks the faye callbacks so no refresh runs against this module after it is disposed.
        /// </summary>
        public void Dispose()
        {
            App.proxy.fayeProxy.onUpdateMember = null;
            App.proxy.fayeProxy.onRoomCountChange = null;
        }
    }
}
