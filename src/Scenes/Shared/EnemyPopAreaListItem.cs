/*
 * Shows one area row in the enemy appearance list. Tower areas get a plain region label; other
 * areas show region plus area name, grayed and disabled when not enterable. An enterable row's
 * button closes the caller's window and all screens, then loads the world map at that area.
 */
using System;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using UniLinq;

namespace Scenes.Shared
{
	public class EnemyPopAreaListItem : MonoBehaviour
	{
		[SerializeField] private Button _button;
		[SerializeField] private Text _text;
		[SerializeField] private Image _buttonImage;

		public void Initialize(AreaMasterVO areaMaster, Action close)
		{
			var regionMaster = App.core.regionMasterDic[areaMaster.region_code];
			// Tower regions get a label with no button, showing only the region name.
			if (areaMaster.region_kind == (int)RegionMasterVO.KIND.TOWER)
			{
				_button.gameObject.SetActive(false);
				_text.text = regionMaster.name;
				return;
			}
			var isAbleToEnter = areaMaster.ableToEnter;
			_button.interactable = isAbleToEnter;
			if (!isAbleToEnter)
			{
				_buttonImage.material = SceneLoader.Instance.materials.grayScele;
			}
			if (isAbleToEnter)
			{
				// The close callback runs before the screens close and the map loads.
				_button.onClick.AddListener(() => {
					close();
					ScreenManager.CloseAllScreen();
					WorldMapSceneController.Load(regionMaster.code, null, areaMaster, null, false, false);
				});
			}
			_text.text = regionMaster.name + areaMaster.name;
		}
	}
}
