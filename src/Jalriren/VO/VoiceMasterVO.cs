/*
 * Describes one voice line with its scene kind, condition category, speaking NPC and valid period.
 * PickVoice filters MasterVO's voice list by kind, category, NPC and App.Now, then picks one at
 * random. LoadVoice and LoadVoiceAndNpcGameObject go through PickVoice, optionally cover the
 * screen with the connection modal, load the asset bundles through SceneLoader and hand the voice
 * to the callback once loading ends.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
	/// <summary>
	/// ボイスマスター。kind（場面）、category（時間帯・レアリティなどの条件）、npc_code（話すNPC。0は式姫など）で選ばれる。
	/// </summary>
	[Serializable]
	public class VoiceMasterVO
	{
		/// <summary>kindに名前のあるもの</summary>
		public enum MasterCode
		{
			LOGIN_BONUS = 14,	//ログインボーナス
		}

		/// <summary>categoryに名前のあるもの</summary>
		public enum CategoryType
		{
			BATTLE = 1,	//レイドバトル
		}

		public int code;
		public int kind;
		public int category;
		public int npc_code;
		public string file_name;
		public string message;		//吹き出しの台詞
		public string beginning_at_str;
		public string end_at_str;

		/// <summary>
		/// An empty start means no lower bound and an empty end means no upper bound; the strings
		/// are parsed again on every read.
		/// </summary>
		public DateTime beginning_at {
			get { return !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue; }
		}
		public DateTime end_at {
			get { return !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue; }
		}

		public string voice_path {
			get { return AssetBundlePaths.system_voice_path + file_name; }
		}

		/// <summary>npc_codeが0なら null</summary>
		public NpcMasterVO npcMaster {
			get {
				NpcMasterVO npc;
				// Any code not found in npcMasterDic also gives null, not only 0.
				App.core.npcMasterDic.TryGetValue(npc_code, out npc);
				return npc;
			}
		}

		/// <summary>
		/// 期間内のボイスから一つを無作為に選ぶ。npcCodeが0のときはホームに出られるNPC（またはNPCなし）のボイスから選ぶ。
		/// 該当がなければ null。
		/// </summary>
		public static VoiceMasterVO PickVoice(int kind, int category, int npcCode)
		{
			DateTime now = App.Now;
			// Both ends of the period are inclusive, and now is read once so every candidate is
			// tested against the same time.
			List<VoiceMasterVO> voices = MasterVO.Instance.VoiceMasterVOs.Where(vo =>
				vo.kind == kind && vo.category == category
				&& (npcCode == 0 ? (vo.npc_code == 0 || App.core.playerVO.npcAbleToApperHome(vo.npc_code)) : vo.npc_code == npcCode)
				&& vo.beginning_at <= now && now <= vo.end_at).ToList();
			if (voices.Count == 0) {
				return null;
			}
			// The int overload of Random.Range excludes the upper bound, so with 3 matches the
			// index is 0, 1 or 2, each equally likely.
			return voices[UnityEngine.Random.Range(0, voices.Count)];
		}

		/// <summary>
		/// ボイスを選んでアセットバンドルを読み込み、読み込めたらcallbackを呼ぶ。ボイスがなければcallbackは呼ばれない。
		/// </summary>
		public static void LoadVoice(int kind, int category, int npcCode, Action<VoiceMasterVO> callback, bool modal = true)
		{
			VoiceMasterVO voice = PickVoice(kind, category, npcCode);
			if (voice == null) {
				Debug.LogError("[VoiceMasterVO.LoadVoice] no voice kind:" + kind + " category:" + category + " npc:" + npcCode);
				return;
			}
			// The modal is hidden inside the load callback, just before callback runs.
			if (modal) {
				SceneLoader.Instance.ShowHTTPConnectionModal();
			}
			SceneLoader.Instance.LoadAssetBundleAsync(voice.voice_path, asset => {
				if (modal) {
					SceneLoader.Instance.HideHTTPConnectionModal();
				}
				callback(voice);
			});
		}

		/// <summary>
		/// ボイスと、話すNPCの顔（表情emotion）を読み込む。台詞はmessageCallbackに読み込み前に渡す。
		/// </summary>
		public static void LoadVoiceAndNpcGameObject(int kind, int category, int npcCode, int emotion, Action<VoiceMasterVO, GameObject> callback, Action<string> messageCallback = null, bool modal = true)
		{
			VoiceMasterVO voice = PickVoice(kind, category, npcCode);
			// Voices without an NPC are rejected here because there would be no face to load;
			// callback never runs in that case.
			if (voice == null || voice.npcMaster == null) {
				Debug.LogError("[VoiceMasterVO.LoadVoiceAndNpcGameObject] no npc voice kind:" + kind + " category:" + category + " npc:" + npcCode);
				return;
			}
			if (messageCallback != null) {
				// The line is handed over before any loading, so it can be shown while the assets
				// arrive.
				messageCallback(voice.message);
			}
			string facePath = voice.npcMaster.FaceScenePath(emotion);
			if (modal) {
				SceneLoader.Instance.ShowHTTPConnectionModal();
			}
			SceneLoader.Instance.LoadAssetBundlesAsync(new List<string> { voice.voice_path, facePath }, assets => {
				if (modal) {
					SceneLoader.Instance.HideHTTPConnectionModal();
				}
				callback(voice, (GameObject)assets[facePath]);
			});
		}
	}
}
