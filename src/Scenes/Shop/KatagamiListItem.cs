/*
 * A reusable table cell for one katagami item. The first UpdateContent creates the icon as a child
 * at a fixed offset and scale, and every call, including reuse for another row, refreshes the
 * count text and reinitializes that same icon.
 */
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;
using Jalriren.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shop
{
	public class KatagamiListItem : TableViewCell<ItemVO>
	{
		static Vector3 KATAGAMI_SCALE = new Vector3(1.5f, 1.5f);
		static Vector3 KATAGAMI_POS = new Vector3(0f, 10f);

		[SerializeField]
		GameObject _katagamiIconPrefab;
		[SerializeField]
		Text _katagamiNum;
		KatagamiIcon _katagamiIcon;

		public override void UpdateContent(ItemVO itemVO)
		{
			if (_katagamiIcon == null)
			{
				var obj = Instantiate(_katagamiIconPrefab);
				obj.transform.SetParent(transform, false);
				obj.GetRectTransform().anchoredPosition = KATAGAMI_POS;
				obj.GetRectTransform().localScale = KATAGAMI_SCALE;
				_katagamiIcon = obj.GetComponent<KatagamiIcon>();
			}
			_katagamiNum.text = itemVO.num.ToString();
			_katagamiIcon.Initialize(itemVO.master);
		}
	}
}
