/*
 * Fills a window with one button per area; each button shows the area's name under _listParent and
 * passes that area to OnClickListItem when clicked.
 */
using Jalriren.VO;
using Jalriren.SceneController;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace Scenes.UnitMenu
{
	
	public class MaterialAreaWindow : WindowBase
	{

		[SerializeField]
		private GameObject _materialAreaListItemPrefab;

		[SerializeField]
		private Transform _listParent;

		public void Initialize(List<AreaMasterVO> areaVOs)
		{
			foreach(var  AreaVO in areaVOs){
				CreateListItem(AreaVO);
			}
		}

		private void CreateListItem(AreaMasterVO areaVO)
		{
			var go = GameObject.Instantiate(_materialAreaListItemPrefab);
			go.transform.SetParent(_listParent, false);
			go.FindDeep("RegionName").GetComponent<Text>().text = areaVO.name;

			go.GetComponent<Button>().onClick.AddListener(() =>
			{
				OnClickListItem(areaVO);
			});
		}

		private void OnClickListItem(AreaMasterVO areaVO)
		{

		}

		/// <summary>
		/// After the base cleanup the window destroys its own GameObject, so a disposed window
		/// cannot be shown again.
		/// </summary>
		protected override void Dispose()
		{
			base.Dispose();
			Object.Destroy(this.gameObject);
		}
	}
}
