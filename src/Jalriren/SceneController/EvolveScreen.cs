/*
 * Shows the confirmation page for evolving a unit. Initialize fills in the current and next rarity
 * and the required and owned soul counts. It greys out the decide button when the player owns too
 * few souls. OnClickDecide sends the evolve request. Its callback loads a voice, refreshes the
 * caller, and opens EvolveAnimationScreen with the old and new unit data.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;
using Scenes.ExpeditionMenu.Battle;

namespace Jalriren.SceneController
{
	public class EvolveScreen : ScreenBase
	{
		[SerializeField]
		FaceIconAsset _faceIcon;

		[SerializeField]
		Text _wantItem;

		[SerializeField]
		Text _haveItem;

		[SerializeField]
		Text _itemName;

		[SerializeField]
		Text _beforeRarity;

		[SerializeField]
		Text _afterRarity;

		[SerializeField]
		RawImage _unitIconRawImage;

		[SerializeField]
		Button _decideButton;

		[SerializeField]
		GameObject _evolveAnimationScreenPrefab;

		[SerializeField]
		Material _grayScale;

		[SerializeField]
		List<GameObject> _whenLevelMaxInActiveList;

		[SerializeField]
		List<GameObject> _whenLevelMaxActiveList;

		UnitVO _unitVO;

		System.Action<UnitVO> _updateScreen;

		public const int MAX_RARITY = 5;
		public void Initialize(UnitVO unitVO, System.Action<UnitVO> updateScreen=null)
		{

			_unitVO = unitVO;

			// For units at rarity 5 or more, the screen is returned from, but the fields below are
			// still filled in.
			if(_unitVO.rarity >= MAX_RARITY)
			{
				OnClickCancel();
			}

			// A null argument keeps any callback stored by an earlier call.
			if(updateScreen != null)
			{
				_updateScreen = updateScreen;
			}

			_beforeRarity.text = unitVO.rarity.ToString();
			_afterRarity.text = (unitVO.rarity + 1).ToString();
			_itemName.text = unitVO.name + 	"の型紙";
			//型紙の名前をきめる
			_wantItem.text = unitVO.required_soul_num_to_evolve.ToString();


			// Souls are items whose master kind is SHIKIHIME_SOUL and whose kind code matches the
			// unit's shikihime code. The first match is used, and no match counts as zero.
			var findedItemVO = App.core.items.FirstOrDefault(vo => vo.master.kind == (int)ItemMasterVO.ITEM_KIND.SHIKIHIME_SOUL && vo.master.kind_code == unitVO.shikihime_code);

			int haveItemVONum = 0;

			if(findedItemVO != null)
			{
				haveItemVONum = findedItemVO.num;
			}

			_haveItem.text = haveItemVONum.ToString();

			// Example: 30 required and 12 owned leaves the button disabled and grey. Equal counts
			// keep it enabled.
			if(unitVO.required_soul_num_to_evolve > haveItemVONum)
			{
				//ここで もし御霊足りなかったら グレーゾーンにするように
				_decideButton.interactable = false;
				_decideButton.image.material = _grayScale;
			}

			SetUnitIcon();
		}

		void SetUnitIcon()
		{
			var assets = new List<string>();

			var face_path = AssetBundlePaths.battle_face_path + _unitVO.image_name;
			var mask_path = AssetBundlePaths.battle_face_mask_path + _unitVO.image_name;

			assets.Add(face_path);
			assets.Add(mask_path);

			SceneLoader.Instance.LoadAssetBundlesAsync(assets, delegate(Dictionary<string, Object> dict) {
				_unitIconRawImage.texture = (Texture2D)dict[face_path];

				// The mask texture is fed to the shader's _MaskTex slot to shape the face icon.
				string shaderName = "UI/GradiateMask";
				Shader shader = Shader.Find(shaderName);
				Material material = new Material(shader);

				material.SetTexture("_MaskTex", (Texture2D)dict[mask_path]);

				_unitIconRawImage.material = material;
			});
		}

		public void OnClickDecide()
		{


			App.proxy.evolveProxy.Evolve(_unitVO, delegate(UnitVO unitVO) {
				Jalriren.VO.VoiceMasterVO.LoadVoice(9, unitVO.rarity, 0, 
					delegate(VoiceMasterVO voice) {

						if(_updateScreen !=  null)
						{
							_updateScreen.Invoke(unitVO);
						}

						var evolveScreen = Instantiate(_evolveAnimationScreenPrefab).GetComponent<EvolveAnimationScreen>();
						// _unitVO is the pre-evolve unit captured in this screen, and unitVO is
						// the result from the request.
						evolveScreen.Initialize(_unitVO, unitVO, voice.voice_path); 

						ScreenManager.Open(evolveScreen,true,false,true, true);
					}, true);
			});
			// Returns from this screen right after issuing the request, without waiting for its
			// callback.
			OnClickCancel();
		}

		public void OnClickCancel()
		{
			ScreenManager.Return();
		}
	}
}
