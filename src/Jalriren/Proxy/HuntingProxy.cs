/*
 * Fetches a group's hunting state from the JSON API, sends supply and revive requests, and turns
 * the responses into HuntingVO objects. Load, Supply and the two revive calls each send one
 * request through the inherited loader and finish inside its success callback, so results reach
 * the caller through its delegate and not as return values. BuildHuntingVO is the shared parser:
 * it fills the flat fields with json2vo and then attaches the message and unit lists built by the
 * helper methods below. The revive calls only report completion and leave any refresh of local
 * state to the caller.
 */
using UnityEngine;
using LitJson;
using Jalriren.VO;
using System.Collections.Generic;
using Jalriren.Util;

namespace Jalriren.Proxy
{
	public class HuntingProxy : BaseProxy
	{
		public HuntingProxy ()
		{
		}
		
		/// <summary>
		/// 狩り状態をロード
		/// 経験値獲得を維持している場合はhunting_atは存在しない
		/// </summary>
		/// <param name="groupCode">Group code.</param>
		public void Load (int groupCode, System.Action<HuntingVO, int, HuntingVO> callback)
		{
			// The group code is concatenated into the path, so group 5 requests
			// "/api/huntings/5.json".
			loader.GetJSON ("/api/huntings/" + groupCode + ".json", null, (json) => {
				HuntingVO curVO = BuildHuntingVO (json ["hunting"]);
				HuntingVO lastVO = null;
				// last_hunting is optional; when it is absent or null the callback receives null
				// as its third argument.
				if (json.Keys.Contains ("last_hunting") && json ["last_hunting"] != null) {
					lastVO = BuildHuntingVO (json ["last_hunting"]);
				}
				// next_status stays 0 unless the response carries a non-null value.
				int next_status = 0;
				if (json.Keys.Contains("next_status") && json["next_status"] != null)
				{
					next_status = (int)json["next_status"];	
				}
				
				// DateTime.MinValue marks a missing timestamp, so callers compare against it
				// instead of checking for null; last_recovered_at below follows the same rule.
				if (json.Keys.Contains ("next_huntable_at") && json ["next_huntable_at"] != null) {
					curVO.next_huntable_at = System.DateTime.Parse (json ["next_huntable_at"].ToString ());
				} else {
					curVO.next_huntable_at = System.DateTime.MinValue;
				}
				
				if (json.Keys.Contains("last_revived_at") && json["last_revived_at"] != null)
				{
					// The server key last_revived_at is stored in the differently named field
					// last_recovered_at.
					curVO.last_recovered_at = System.DateTime.Parse (json["last_revived_at"].ToString ());
				}
				else
				{
					curVO.last_recovered_at = System.DateTime.MinValue;
				}
				callback (curVO, next_status, lastVO);
			}, null, null, true, true, false);
		}
		
		/// <summary>
		/// 狩り支援
		/// </summary>
		/// <param name="amount">Amount.</param>
		/// <param name="huntingCode">Hunting code.</param>
		public void Supply (int amount, int huntingCode, System.Action<HuntingVO> callback)
		{
			JsonData param = new JsonData ();
			param ["amount"] = amount;
			param ["hunting_code"] = huntingCode;
			
			loader.PostJSON ("/api/huntings/supply.json", param, (json) => {
				// The supply response body is the hunting object itself, not wrapped under a
				// "hunting" key as in Load.
				HuntingVO curVO = BuildHuntingVO (json);
				callback (curVO);
			}, null, false, null, true, true, false);
		}
		
		/// <summary>
		/// 回復カードで復活
		/// </summary>
		/// <param name="hunting_unit_ids">Hunting unit_ids.</param>
		/// <param name="callback">Callback.</param>
		public void RecoverUnit (List<int> hunting_unit_ids, System.Action callback)
		{
			JsonData param = new JsonData ();
			// The id list is converted to a JSON array so it is sent as one parameter.
			param ["hunting_unit_ids"] = hunting_unit_ids.ToJsonData ();
			loader.PostJSON ("/api/huntings/revive_units.json", param, (json) => {
				if (callback != null)
				{
					callback ();
				}
			}, null, false, null, true, true, false);
		}
		
		/// <summary>
		/// 回復アイテムで復活
		/// </summary>
		/// <param name="hunting_unit_ids">Hunting unit_ids.</param>
		/// <param name="callback">Callback.</param>
		public void RecoverUnitWithItem (List<int> hunting_unit_ids , int itemCode , System.Action callback)
		{
			JsonData param = new JsonData ();
			param ["hunting_unit_ids"] = hunting_unit_ids.ToJsonData ();
			param ["item_code"] = itemCode;
			// Uses the same endpoint as RecoverUnit; only the added item_code parameter
			// distinguishes this request.
			loader.PostJSON ("/api/huntings/revive_units.json", param, (json) => {
				if (callback != null)
				{
					callback ();
				}
			}, null, false, null, true, true, false);
		}
		
		/// <summary>
		/// 出撃ログを読み込む
		/// </summary>
		/// <param name="json">Json.</param>
		public HuntingVO BuildHuntingVO (JsonData json)
		{
			HuntingVO vo = new HuntingVO ();
			// After the flat fields are copied, the nested lists are built by dedicated methods;
			// if either key is absent or null, that field is left as the new VO holds it.
			json2vo (vo, json);
			
			// 出撃ログ一覧
			if (json.Keys.Contains ("messages") && json ["messages"] != null) {
				List<HuntingMessageVO> huntingMessageList = BuildHuntingMessageVOs (json ["messages"]);
				vo.messages = huntingMessageList;
			}
			
			// 出撃メンバー一覧
			if (json.Keys.Contains ("units") && json ["units"] != null) {
				List<HuntingUnitVO> huntingUnitList = BuildHuntingUnitVOs (json ["units"]);
				vo.units = huntingUnitList;
			}
			
			return vo;
		}
		
		/// <summary>
		/// 出撃ログを読み込む
		/// </summary>
		/// <param name="json">Json.</param>
		public List<HuntingMessageVO> BuildHuntingMessageVOs (JsonData json)
		{
			List<HuntingMessageVO> messageVOs = new List<HuntingMessageVO> ();
			
			// Walks the JSON array by index, so the list keeps the server's message order; an
			// empty array yields an empty list.
			for (int i = 0; i < json.Count; i++) {
				HuntingMessageVO messageVO = BuildHuntingMessageVO (json [i]);
				messageVOs.Add (messageVO);
			}
			
			return messageVOs;
		}
		
		/// <summary>
		/// 出撃ログを読み込む
		/// </summary>
		/// <param name="json">Json.</param>
		public HuntingMessageVO BuildHuntingMessageVO (JsonData json)
		{
			HuntingMessageVO vo = new HuntingMessageVO ();
			json2vo (vo, json);
			
			// published_at is parsed only when the key is present and its value is not null.
			if (json.Keys.Contains ("published_at") && json ["published_at"] != null)
			{
				// DateTime.Parse reads the string with the current culture; when the key is
				// missing the field keeps its default value.
				vo.published_at = System.DateTime.Parse (json["published_at"].ToString());
			}
			return vo;
		}
		
		/// <summary>
		/// 出撃ユニットを読み込む
		/// </summary>
		/// <param name="json">Json.</param>
		public List<HuntingUnitVO> BuildHuntingUnitVOs (JsonData json)
		{
			List<HuntingUnitVO> huntingUnitVOs = new List<HuntingUnitVO> ();
			
			for (int i = 0; i < json.Count; i++) {
				// Units need no extra parsing, so json2vo alone fills each element.
				HuntingUnitVO huntingUnitVO = new HuntingUnitVO ();
				json2vo (huntingUnitVO, json [i]);
				huntingUnitVOs.Add (huntingUnitVO);
			}
			
			return huntingUnitVOs;
		}
	}
}
