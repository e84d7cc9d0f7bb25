/*
 * Shows one skill's icon, MP, CT and type icons in a detail view, or an empty placeholder after
 * Clear. SetData reuses the base class's filling, while Clear reaches the same children through
 * lookups cached under _skillGO.
 */
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Scenes.UnitMenu
{
	public class SkillDetailIcon : SkillIconBase
	{

		[SerializeField]
		private GameObject _emptySkillIcon;

		[SerializeField]
		private GameObject _skillGO;

		private RawImage _skillIcon;
		/// <summary>
		/// Each cached property finds its child by name under _skillGO on first access and reuses
		/// it afterwards.
		/// </summary>
		private RawImage skillIcon
		{
			get
			{
				if (_skillIcon == null)
				{
					_skillIcon = _skillGO.FindDeep("SkillIcon").GetComponent<RawImage>();
				}
				return _skillIcon;
			}
		}

		private Text _mpText;
		private Text mpText
		{
			get
			{
				if (_mpText == null)
				{
					_mpText = _skillGO.FindDeep("MPValue").GetComponent<Text>();
				}
				return _mpText;
			}
		}

		private Text _ctText;
		private Text ctText
		{
			get
			{
				if (_ctText == null)
				{
					_ctText = _skillGO.FindDeep("CTValue").GetComponent<Text>();
				}
				return _ctText;
			}
		}

		private List<RawImage> _skillTypeImages;
		private List<RawImage> skillTypeImages
		{
			get
			{
				if (_skillTypeImages == null)
				{
					_skillTypeImages = new List<RawImage>();
					var icons = _skillGO.FindDeep("SkillType").gameObject;
					// Collects Image1 to Image3, the same three slots the base class fills with
					// type icons.
					for (var i = 0; i < 3; i++)
					{
						var skillTypeImage = icons.FindDeep("Image" + (i + 1), true).GetComponent<RawImage>();
						_skillTypeImages.Add(skillTypeImage);
					}
				}
				return _skillTypeImages;
			}
		}

		public void SetData(ActiveAbilityMasterVO vo)
		{
			// Undoes the transparent color set by Clear and hides the placeholder. It then
			// disposes earlier loads before the base class starts a new one.
			skillIcon.color = Color.white;
			_emptySkillIcon.SetActive(false);
			Dispose();
			SetSkillListItem(_skillGO, vo);

		}


		public void Clear()
		{
			skillIcon.color = Color.clear;
			_emptySkillIcon.SetActive(true);
			mpText.text = "-";
			ctText.text = "-";
			foreach (var skillTypeImage in skillTypeImages)
			{
				skillTypeImage.texture = _iconNone;
			}
		}
	}
}
