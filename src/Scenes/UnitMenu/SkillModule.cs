/*
 * Lists a unit's active abilities in the fixed slots of _skillGOs and hides the unused slots. It
 * then shows the first ability's title and description, with the selection cursor on its icon.
 * SetDesctiption can be called later with a slot index to switch the shown ability.
 */
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
	public class SkillModule : SkillIconBase
	{
		[SerializeField]
		private GameObject[] _skillGOs;

		[SerializeField]
		private Text _titleText;

		[SerializeField]
		private Text _descriptionText;

		[SerializeField]
		private ScrollRect _descriptionScroll;

		[SerializeField]
		private GameObject _selectedCursor;

		private UnitVO _unitVO;

		public void Initialize(UnitVO unitVO)
		{
			_unitVO = unitVO;
			Dispose();

			// スキル未設定
			if (unitVO.active_abilities == null)
			{
				return;
			}

			var index = 0;
			// Slots are filled in list order, so slot i matches active_abilities[i], the index
			// SetDesctiption expects.
			foreach (var skill in unitVO.active_abilities)
			{
				_skillGOs[index].SetActive(true);
				SetSkillListItem(_skillGOs[index], skill.master);
				index++;
			}
			for (var i = index; i < _skillGOs.Length; i++)
			{
				_skillGOs[i].SetActive(false);
			}
			// Index 0 is read only when the list has at least one ability.
			if (index > 0)
			{
				SetDesctiption(0);
			}
		}

		public void SetDesctiption(int index)
		{
			if (_unitVO.active_abilities[index] != null){
				SetCursor(index);

				_titleText.text = _unitVO.active_abilities[index].name + " Lv." + _unitVO.active_abilities[index].level.ToString();
				// Scrolls the description back to the top before replacing the text.
				_descriptionScroll.verticalNormalizedPosition = 1f;
				_descriptionText.rectTransform.sizeDelta = new Vector2(_descriptionText.rectTransform.sizeDelta.x, _descriptionText.flexibleHeight);
				_descriptionText.text = _unitVO.active_abilities[index].description;
			}
		}

		private void SetCursor(int index){
			// Moves the cursor under the chosen slot's icon and zeroes its anchored position, so
			// it sits at the icon's anchor.
			_selectedCursor.transform.SetParent(_skillGOs[index].FindDeep("SkillIcon").transform, false);
			_selectedCursor.GetRectTransform().anchoredPosition = Vector3.zero;

		}
	}
}
