/*
 * Client side of multiplayer rooms: listing, creating, joining, searching by secret key,
 * cancelling, quitting, polling and sending stamps through the JSON API. Create and Join store the
 * resulting room in App.core.currentMatchingVO and open its channel on fayeProxy, while Quit
 * closes that channel and clears the field; poll and CallGhost read that field, so they rely on a
 * room having been created or joined first. Load refills the shared App.core.currentMatchingList,
 * keeping only rooms the player's rank allows.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO;
using LitJson;
using UniRx;
using UnityEngine;

namespace Jalriren.Proxy
{
	public class MatchingProxy : BaseProxy
	{
		public MatchingProxy ()
		{
		}
		
		/// <summary>
		/// マッチングリスト取得.
		/// </summary>
		public void Load (System.Action callback, bool showTips = false)
		{
			loader.GetJSON ("/api/matchings.json", null, (json) => {
				// The collection is cleared and refilled in place instead of being replaced, so
				// anything observing this ReactiveCollection keeps a valid reference.
				App.core.currentMatchingList.Clear();
				BuildMatchingVOs (json ["matchings"], App.core.currentMatchingList);
				if (callback != null)
				{
					callback ();
				}
				
				// Called after the caller's callback has already run.
				App.core.UpdateExistenceMatchingList();
			}, null, null, true, true, showTips);			
		}
		
		/// <summary>
		/// Roomでの出現敵一覧の取得.
		/// </summary>
		public void LoadOpenPossibleEnemyList (System.Action<List<RaidMasterVO>> callback, AppLoader.ErrorCallback errorCallback = null)
		{
			JsonData param = new JsonData ();
			// drop_type is always sent as 0 by this request.
			param["drop_type"] = 0;
			loader.PostJSON ("/api/matchings/open_possible_enemy_list.json", param, (json) => {
				
				List<RaidMasterVO> list = new List<RaidMasterVO>();
				
				for (int i = 0; i < json.Count; i++) {
					RaidMasterVO raidMasterVO = BuildRaidMasterVO(json[i]);
					list.Add(raidMasterVO);
				}
				
				callback (list);
			}, errorCallback, false, null, true, true, false);			
		}
		
		/// <summary>
		/// マッチング(Room)の作成.
		/// </summary>
		public void Create (RaidMasterVO raidMasterVO, int difficulty, int partyIndex, string secretKey, System.Action<MatchingVO> callback)
		{
			JsonData param = new JsonData ();
			param ["code"] = raidMasterVO.code;
			param ["party_index"] = partyIndex;
			param ["difficulty"] = difficulty;
			
			// secret_key is sent only when non-empty; otherwise the room is created without one.
			if (!string.IsNullOrEmpty (secretKey)) {
				param ["secret_key"] = secretKey;
			}
			
			loader.PostJSON ("/api/matchings.json", param, (json) => {
				MatchingVO matchingVO = BuildMatchingVO (json);
				// difficulty is set from the argument after building, overriding any value parsed
				// from the response.
				matchingVO.difficulty = difficulty;
				App.core.currentMatchingVO = matchingVO;
				App.proxy.fayeProxy.OpenMatchingCh(matchingVO.id);
				if (callback != null)
				{
					callback (App.core.currentMatchingVO);
				}
			}, null, false, null, true, true, false);			
		}
		
		/// <summary>
		/// マッチング(Room)への参加.
		/// </summary>
		public void Join (MatchingVO matchingVO, int partyIndex, System.Action<MatchingVO> callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			JsonData param = new JsonData ();
			param ["party_index"] = partyIndex;
			
			loader.PostJSON ("/api/matchings/" + matchingVO.id + "/join.json", param, (json) => {
				// The channel is opened with the passed room's id before the response is parsed,
				// whereas Create uses the id from the response.
				App.proxy.fayeProxy.OpenMatchingCh(matchingVO.id);
				MatchingVO _matchingVO = BuildMatchingVO (json);
				App.core.currentMatchingVO = _matchingVO;
				if (callback != null)
				{
					callback (App.core.currentMatchingVO);
				}
			}, errorCallBack , false, null, true, true, false);
		}
		
		/// <summary>
		/// シークレットキーからルームを検索する
		/// </summary>
		/// <param name="secretKey"></param>
		/// <param name="callback"></param>
		/// <param name="errorCallBack"></param>
		public void SearchSecretRoom(string secretKey ,System.Action<MatchingVO> callback , AppLoader.ErrorCallback errorCallBack = null)
		{
            Dictionary<string, string> param = new Dictionary<string, string>();
			
			// The key is escaped for use in a URI before it goes into the GET parameters.
			var key = Uri.EscapeUriString(secretKey);

            param ["secret_key"] = key;

			loader.GetJSON("/api/matchings/secret.json", param, (json) => {
				MatchingVO _matchingVO = BuildMatchingVO (json);
				if (callback != null)
				{
					callback (_matchingVO);
				}
			}, errorCallBack, null, true, true, false);
		}
		
		
		/// <summary>
		/// マッチング(Room)のキャンセル.
		/// </summary>
		public void Cancel (System.Action callback, AppLoader.ErrorCallback error_callback = null)
		{
			loader.PostJSON ("/api/matchings/cancel.json", null, (json) => {
				if (callback != null)
				{
					callback ();
				}
			}, error_callback, false, null, true, true, false);	
		}
		
		/// <summary>
		/// マッチング(Room)の退出.
		/// </summary>
		public void Quit (System.Action callback, AppLoader.ErrorCallback error_callback = null)
		{
			loader.PostJSON ("/api/matchings/quit.json", null, (json) => {
				// Guarded so quitting with no current room still reaches the callback.
				if (App.core.currentMatchingVO != null)
				{
					App.proxy.fayeProxy.CloseMatchingCh(App.core.currentMatchingVO.id);
					App.core.currentMatchingVO = null;    
				}
				if (callback != null)
				{
					callback ();
				}
			}, error_callback, false, null, true, true, false);	
		}
		
		/// <summary>
		/// スタンプを送る.
		/// </summary>
		public void Stamp (string stampName, System.Action callback)
		{
			JsonData param = new JsonData ();
			param ["stamp_name"] = stampName;
			
			loader.PostJSON ("/api/matchings/stamp.json", param, (json) => {
				if (callback != null)
				{
					callback ();
				}
			}, null, false, null, false, true, false);	
		}
		
		/// <summary>
		/// マッチング(Room)の定期通信.
		/// </summary>
		public void poll (System.Action callback = null, AppLoader.ErrorCallback error_callback = null)
		{
			// Returns without a request or callback when no room is current.
			if (App.core.currentMatchingVO == null) return;
			JsonData param = new JsonData ();
			param ["matching_id"] = App.core.currentMatchingVO.id;
			
			loader.PostJSON ("/api/matchings/poll.json", param, (json) => {
				if (callback != null)
				{
					callback ();
				}
			}, error_callback, false, null, false, true, false);
		}
		
		
		/// <summary>
		/// ゴーストを呼ぶ.
		/// </summary>
		public void CallGhost (MatchingVO matchingVO, System.Action callback)
		{
			JsonData param = new JsonData ();
			// The body carries the current room's id, while the URL uses the id of the room passed
			// in.
			param ["matching_id"] = App.core.currentMatchingVO.id;
			
			loader.PostJSON ("/api/matchings/" + matchingVO.id + "/ghost_join.json", param, (json) => {
				if (callback != null)
				{
					callback ();
				}
			}, null, false, null, true, true, false);
		}
		
		
		/// <summary>
		/// マッチング(Room)ListのVO構築.
		/// </summary>
		/// <returns>The matching v os.</returns>
		/// <param name="json">Json.</param>
		private ReactiveCollection<MatchingVO> BuildMatchingVOs (JsonData json, ReactiveCollection<MatchingVO> vos)
		{
			for (int i = 0; i < json.Count; i++) {
				// Rooms whose required_rank exceeds the player's rank are skipped, and every room
				// is skipped while no player is loaded; a room needing rank 12 is hidden from a
				// rank 10 player.
				if (App.core.playerVO == null || (int)json[i]["required_rank"] > App.core.playerVO.rank) continue;
				vos.Add (BuildMatchingVO (json [i]));
			}
			
			return vos;
		}
	} // MatchingProxy
}
