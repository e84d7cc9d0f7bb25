using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Guild
{
	/// <summary>
	/// A place where the hunt's supply item drops: an area, which opens on the world map, or a
	/// raid, which opens in the raid menu. Places the player cannot enter yet are grayed out.
	/// </summary>
	public class HuntDropAreaListItem : MonoBehaviour
	{
		[SerializeField] private Button _button;
		[SerializeField] private Text _text;
		[SerializeField] private Image _buttonImage;

		/// <summary>
		/// Exactly one of the two is given.
		/// </summary>
		public void Initialize(AreaMasterVO areaMaster, RaidMasterVO raidMaster)
		{
			bool isAbleToEnter;
			if (areaMaster != null) {
				var regionMaster = App.core.regionMasterDic[areaMaster.region_code];
				_text.text = regionMaster.name + areaMaster.name;
				isAbleToEnter = areaMaster.ableToEnter;
				_button.onClick.AddListener(() => {
					ScreenManager.CloseAllScreen();
					WorldMapSceneController.Load(regionMaster.code, null, areaMaster, null, false, false);
				});
			} else {
				_text.text = raidMaster.enemyUnitMaster.name;
				isAbleToEnter = raidMaster.IsEnoughRank(RaidMasterVO.Difficulty.EASY);
				_button.onClick.AddListener(() => {
					ScreenManager.CloseAllScreen();
					// The raid kind is cast straight to the raid menu's Menu enum, as the other
					// raid links do.
					App.sceneLoader.mainOverlay.OpenRaidMenuScreen((Scenes.Matching.RaidMenuScreen.Menu)raidMaster.kind, raidMaster.code, RaidMasterVO.Difficulty.EASY);
				});
			}

			_button.interactable = isAbleToEnter;
			if (!isAbleToEnter) {
				_buttonImage.material = SceneLoader.Instance.materials.grayScele;
			}
		}
	}
}
