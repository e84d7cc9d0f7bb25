/*
 * One gallery tile that either loads a still image from an asset bundle, blacks it out with an
 * unlock hint, or removes itself, depending on its area code and the player's story progress. A
 * loaded texture is handed to the owner's callback on click.
 */
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class GalleryListItem : MonoBehaviour
	{
		/// <summary>
		/// ロードする静止画の名前
		/// </summary>
		private string _stillName;

		/// << GalleryListItemからの情報

		/// 必ず更新しなければいけない変数
		///　ギャラリーに表示するのに必要なコードがあるかどうかを状態で持っておくための変数
		private int _areaCode = -1;
		private Action<Texture> _action;

		/// << GalleryListItemへの情報

		[SerializeField]
		private Text _lockText;
		/// <summary>
		/// 静止画を読み込んで表示する場所
		/// </summary>
		[SerializeField]
		private RawImage _stillImage;

		private System.IDisposable _loadSub = null;
		/// <summary>
		/// Looks the area up on every read and returns null when the code is missing, as with the
		/// -1 used for always-visible stills.
		/// </summary>
		public AreaMasterVO areaMaster {
			get {
				if (MasterVO.Instance.AreaMasterDic.ContainsKey(_areaCode)) {
					return MasterVO.Instance.AreaMasterDic[_areaCode];
				}
				return null;
			}
		}

		//大きくるタンプ静止画のAssetbundlePathを単純まとめているだけ
		//ギャラリーにはバトル、チャットのスタンプは表示しない
		private string assetBundleStillPath
		{
			get
			{
				return AssetBundlePaths.battle_field_2d_path + _stillName;
			}
		}

		public void Initialize(int a_areaCode, string a_stillName, Action<Texture> a_action)
		{
			// 引数を保管
			_areaCode = a_areaCode;
			_stillName = a_stillName;
			_action = a_action;

			// Code -1 shows the still directly; a STORY area shows it only once the player's area
			// record has is_received_reward set, and otherwise blacks it out; any other area, or
			// an unknown code, destroys the tile.
			if (_areaCode == -1) {
				SetStill();
			} else if (areaMaster != null && areaMaster.kind == RegionKind.STORY) {
				var areaVO = App.core.playerVO.areas.Find(a => a.area_code == areaMaster.code);
				if (areaVO != null && areaVO.is_received_reward) {
					SetStill();
				} else {
					SetBlackBoard();
				}
			} else {
				Destroy(gameObject);
			}

		}

		/// <summary>
		/// 解放できない静止画のエリアを黒でぬりつぶす
		/// </summary>
		public void SetBlackBoard()
		{
			//並びだけ統一。説明文必ず3行。
			_lockText.text = MasterVO.Instance.RegionMasterDic[areaMaster.region_code].name + " " + areaMaster.name + "\nの物語を読むと解放されます。";
			_stillImage.texture = null;
			_stillImage.color = Color.black;
		}

		/// <summary>
		/// ギャラリークリック時の動き
		/// </summary>
		public void OnClickGalleryListItem()
		{
			// Locked tiles have a null texture and loading tiles have the image disabled, so
			// neither forwards a click.
			if (_stillImage.enabled && _stillImage.texture != null && _action != null) {
				_action(_stillImage.texture);
			}
		}
		#region スタンプ画像をロードする関数群
		/// <summary>
		/// 大きいスタンプを表示
		/// </summary>
		public void SetStill()
		{
			if (this._stillImage != null) {
				// The image stays hidden until the asset arrives; the callback re-enables it, sets
				// the texture and drops the load subscription.
				this._stillImage.enabled = false;
				//Assetbundleのロード
				_loadSub = SceneLoader.Instance.LoadAssetBundleAsync(assetBundleStillPath, asset => {
					this._stillImage.enabled = true;
					this._stillImage.texture = asset as Texture2D;

					DisposeLoadSubscription();
				});
			}
		}

		void DisposeLoadSubscription()
		{
			if (_loadSub != null) {
				_loadSub.Dispose();
				_loadSub = null;
			}
		}
		#endregion
	}
}
