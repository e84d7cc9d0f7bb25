/*
 * Plays audio through one BGMPlayer, one SEPlayer and one voice AudioSource, all set up in Awake.
 * They are fed by SoundData components found in SceneLoader, or loaded from bundles that are
 * unloaded right after. BGM and SE data are registered with their player once loaded, so later
 * calls play at once, while voice data is fetched on every call. Fades advance by real time
 * measured between frames.
 */
using System;
using UnityEngine;
using Jalriren.Core.AssetBundle;
using Jalriren.Sound;

namespace Jalriren.Core {
	/// <summary>
	/// BGM、SE、ボイスを鳴らす。BGM と SE は名前で指定し、まだ登録していなければアセットバンドル
	/// （gameobject/bgm/名前、gameobject/se/名前）の SoundData を読み込んで登録してから鳴らす。
	/// ボイスはアセットバンドル名（voice_path）で指定し、1 つだけ鳴らす。
	/// </summary>
	public class SoundManager : MonoBehaviour {
		private static SoundManager _instance;

		private readonly BGMPlayer _bgmPlayer = new BGMPlayer();
		private readonly SEPlayer _sePlayer = new SEPlayer();
		private AudioSource _voiceSource;

		/// <summary>最後に PlayBGM で頼まれた BGM。読み込みを待つ間に別の BGM を頼まれたら前のは鳴らさない</summary>
		private string _requestedBGMName;
		/// <summary>
		/// Real time of the previous Update, seeded in Awake so the first delta stays small.
		/// </summary>
		private float _prevTime;

		public static SoundManager Instance {
			get {
				if (_instance == null) {
					_instance = App.Instance.FindDeep("SoundManager").GetComponent<SoundManager>();
				}
				return _instance;
			}
		}

		public BGMPlayer bgmPlayer {
			get { return _bgmPlayer; }
		}

		public SEPlayer sePlayer {
			get { return _sePlayer; }
		}

		void Awake() {
			_bgmPlayer.Initialize(gameObject);
			_sePlayer.Initialize(gameObject);
			_voiceSource = gameObject.AddComponent<AudioSource>();
			_prevTime = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// フェードは一時停止（timeScale 0）や倍速の間も実時間で進める。
		/// </summary>
		void Update() {
			var now = Time.realtimeSinceStartup;
			var deltaTime = now - _prevTime;
			_prevTime = now;

			_bgmPlayer.Update(deltaTime);
			_sePlayer.Update(deltaTime);
		}

		/// <summary>
		/// 鳴っている BGM を止めて bgmName に替える。同じ BGM が鳴っていればそのまま。
		/// </summary>
		public void PlayBGM(string bgmName) {
			if (string.IsNullOrEmpty(bgmName)) {
				return;
			}
			// Recorded before loading, so the latest request wins: if PlayBGM("a") is still
			// loading when PlayBGM("b") starts b, then a is only registered when it arrives.
			_requestedBGMName = bgmName;
			if (_bgmPlayer.IsLoaded(bgmName)) {
				StartBGM(bgmName);
				return;
			}
			LoadSoundData<BGMData>(AssetBundlePaths.bgm_path + bgmName, data => {
				_bgmPlayer.AddSoundData(data);
				if (_requestedBGMName == bgmName) {
					StartBGM(bgmName);
				}
			});
		}

		public void StopBGM() {
			// Clearing the request stops a BGM that is still loading from starting after the stop.
			_requestedBGMName = null;
			_bgmPlayer.StopAll();
		}

		public void PlaySE(string seName) {
			// Nothing checks for a newer request here, so each requested SE plays when its data
			// arrives, however late.
			if (_sePlayer.IsLoaded(seName)) {
				_sePlayer.Play(seName);
				return;
			}
			LoadSoundData<SEData>(AssetBundlePaths.se_path + seName, data => {
				_sePlayer.AddSoundData(data);
				_sePlayer.Play(seName);
			});
		}

		public void StopSE() {
			_sePlayer.StopAll();
		}

		/// <summary>
		/// ボイスを鳴らす。前のボイスは止まる。volume が負なら設定のボイス音量で鳴らす。
		/// </summary>
		public void PlayVoice(string voicePath, float volume = -1f) {
			// The voice is looked up or loaded on every call and is not registered with any
			// player.
			LoadSoundData<SEData>(voicePath, data => {
				var volumes = SavableSingleton<Settings>.Instance.volumes;
				// For example, originalVolume 0.8 with volume -1 and a voice setting of 0.5 gives
				// 0.4; passing volume 1 gives 0.8; muting gives 0.
				var voiceVolume = (volume < 0f) ? volumes.voice : volume;
				_voiceSource.Stop();
				_voiceSource.clip = data.audioClip;
				_voiceSource.loop = false;
				_voiceSource.volume = volumes.isMuteVoice ? 0f : data.originalVolume*voiceVolume;
				_voiceSource.Play();
			});
		}

		public void StopVoice() {
			_voiceSource.Stop();
		}

		private void StartBGM(string bgmName) {
			// Keeps a BGM that is already playing from restarting.
			if (_bgmPlayer.IsPlaying(bgmName)) {
				return;
			}
			_bgmPlayer.StopAll();
			_bgmPlayer.Play(bgmName);
		}

		/// <summary>
		/// シーンで読み込み済みならそれを、無ければアセットバンドルを読み込んで、その GameObject の T を渡す。
		/// </summary>
		private void LoadSoundData<T>(string assetBundleName, Action<T> onLoaded) where T : SoundData {
			var asset = SceneLoader.Instance.FindAsset<GameObject>(assetBundleName);
			if (asset != null) {
				OnLoadSoundAsset(assetBundleName, asset, onLoaded);
				return;
			}
			// Passing true unloads the bundle once the asset is taken; assets[0] is null when
			// loading failed, and OnLoadSoundAsset reports that.
			AssetBundleManager.Instance.LoadAssetsAsync(new[] { assetBundleName }, assets => {
				OnLoadSoundAsset(assetBundleName, assets[0] as GameObject, onLoaded);
			}, true);
		}

		private void OnLoadSoundAsset<T>(string assetBundleName, GameObject asset, Action<T> onLoaded) where T : SoundData {
			var data = (asset != null) ? asset.GetComponent<T>() : null;
			// onLoaded is skipped in this case, so a missing asset or component only logs an error
			// and plays nothing.
			if (data == null) {
				Debug.unityLogger.LogError("Error", "not exist sound : " + assetBundleName);
				return;
			}
			onLoaded(data);
		}
	}
}
