/*
 * Fills a unit status panel with base stats, the stat differences for a key ring, power, face
 * icon, job name and a row of soul icons. A null key ring is replaced by a new KeyRingVO, so the
 * differences are still filled. SetLine runs after both status fills and decides each stat's
 * background sprite and outline colour from the text it finds under that background. SetSoulLine
 * rebuilds the icon row on every call.
 */
using System.Linq;
using Jalriren;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
	public class KeyRingStatusModule : MonoBehaviour
	{
		[SerializeField]
		private StatusAssignment _unitStatus;
		[SerializeField]
		private StatusAssignment _diffUnitStatus;
		[SerializeField]
		private Image _hpBg;
		[SerializeField]
		private Image _mpBg;
		[SerializeField]
		private Image _atkBg;
		[SerializeField]
		private Image _magicAtkBg;
		[SerializeField]
		private Image _defBg;
		[SerializeField]
		private Image _magicDefBg;
		[SerializeField]
		private Image _mindBg;
		[SerializeField]
		private Image _agilityBg;
		[SerializeField]
		private Image _doubleRatioBg;
		/// <summary>
		/// Background sprites for a stat whose text has a plus sign, a minus sign, or neither.
		/// </summary>
		[SerializeField]
		private Sprite _redLine;
		[SerializeField]
		private Sprite _blueLine;
		[SerializeField]
		private Sprite _invinsible;
		[SerializeField]
		private UnitFaceIcon _faceIcon;
		[SerializeField]
		private Text _jobNameText;
		[SerializeField]
		private Text _powerText;
		[SerializeField]
		private Transform _soulIconParent;
		[SerializeField]
		private GameObject _soulIconPrefab;
		
		/// <summary>
		/// Outline colours for stat texts, red for a plus and blue for a minus. In the neither case
		/// the outlines are left as they were.
		/// </summary>
		private Color32 redOutLine = new Color32(91, 17, 88, 128);
		private Color32 blueOutLine = new Color32(8, 35, 64, 128);

		public void SetData(UnitVO unitVO, KeyRingVO keyRingVO)
		{
			this._unitStatus.SetData(unitVO);
			// A missing key ring becomes a new KeyRingVO, so the difference display and SetLine
			// never receive null.
			this._diffUnitStatus.SetData(keyRingVO ?? new KeyRingVO(), unitVO);
			SetLine(keyRingVO ?? new KeyRingVO());
			_powerText.text = unitVO.power.ToString();
			_faceIcon.Initialize(unitVO);
			SetSoulLine(unitVO);
			_jobNameText.text = unitVO.name;
		}

		/// <summary>
		/// Runs the same check for each of the nine stats. It reads the Text on the child named
		/// after the stat, such as "HP", under that stat's background. Text containing "+" gets the
		/// red sprite and red outlines; otherwise "-" gets the blue ones; otherwise the background
		/// gets _invinsible. The plus check comes first, so "+5" is red and "-3" is blue. Text with
		/// neither sign, like "0", changes only the sprite.
		/// </summary>
		private void SetLine(KeyRingVO keyRingVO)
		{
			var outlines = _hpBg.FindDeep("HP").GetComponents<Outline>();
			var hpString = _hpBg.FindDeep("HP").GetComponent<Text>().text;
			if (hpString.Contains("+"))
			{
				_hpBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (hpString.Contains("-"))
			{
				_hpBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				// The outline colours are not reset here, so they keep whatever an earlier call
				// set.
				_hpBg.sprite = _invinsible;
			}

			 outlines = _mpBg.FindDeep("MP").GetComponents<Outline>();
			var mpString = _mpBg.FindDeep("MP").GetComponent<Text>().text;
			if (mpString.Contains("+"))
			{
				_mpBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (mpString.Contains("-"))
			{
				_mpBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				_mpBg.sprite = _invinsible;
			}
			outlines = _atkBg.FindDeep("Atk").GetComponents<Outline>();
			var atkString = _atkBg.FindDeep("Atk").GetComponent<Text>().text;
			if (atkString.Contains("+"))
			{
				_atkBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (atkString.Contains("-"))
			{
				_atkBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				_atkBg.sprite = _invinsible;
			}
			
			
			outlines = _magicAtkBg.FindDeep("MagicAtk").GetComponents<Outline>();
			var magicatkString = _magicAtkBg.FindDeep("MagicAtk").GetComponent<Text>().text;
			if (magicatkString.Contains("+"))
			{
				_magicAtkBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (magicatkString.Contains("-"))
			{
				_magicAtkBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				_magicAtkBg.sprite = _invinsible;
			}

			outlines = _defBg.FindDeep("Def").GetComponents<Outline>();
			var defString = _defBg.FindDeep("Def").GetComponent<Text>().text;
			if (defString.Contains("+"))
			{
				_defBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (defString.Contains("-"))
			{
				_defBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				_defBg.sprite = _invinsible;
			}
			
			outlines = _magicDefBg.FindDeep("MagicDef").GetComponents<Outline>();
			var magicdefString = _magicDefBg.FindDeep("MagicDef").GetComponent<Text>().text;
			if (magicdefString.Contains("+"))
			{
				_magicDefBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (magicdefString.Contains("-"))
			{
				_magicDefBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				_magicDefBg.sprite = _invinsible;
			}
			
			
			outlines = _mindBg.FindDeep("Mind").GetComponents<Outline>();
			var mindString = _mindBg.FindDeep("Mind").GetComponent<Text>().text;
			if (mindString.Contains("+"))
			{
				_mindBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (mindString.Contains("-"))
			{
				_mindBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				_mindBg.sprite = _invinsible;
			}
			
			
			outlines = _agilityBg.FindDeep("Agility").GetComponents<Outline>();
			var agilityString = _agilityBg.FindDeep("Agility").GetComponent<Text>().text;
			if (agilityString.Contains("+"))
			{
				_agilityBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (agilityString.Contains("-"))
			{
				_agilityBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				_agilityBg.sprite = _invinsible;
			}

			
			outlines = _doubleRatioBg.FindDeep("DoubleRatio").GetComponents<Outline>();
			var doubleratioString = _doubleRatioBg.FindDeep("DoubleRatio").GetComponent<Text>().text;
			if (doubleratioString.Contains("+"))
			{
				_doubleRatioBg.sprite = _redLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = redOutLine;
				}
			}
			else if (doubleratioString.Contains("-"))
			{
				_doubleRatioBg.sprite = _blueLine;
				foreach (var outline in outlines)
				{
					outline.effectColor = blueOutLine;
				}
			}
			else
			{
				_doubleRatioBg.sprite = _invinsible;
			}
		}

		/// <summary>
		/// Destroys the existing icons, then finds the current enhancement level's grade entry. It
		/// creates one icon for each grade-master entry with the same grade, in the order the
		/// dictionary values are listed. An entry whose level is at or below the current level gets
		/// that grade's icon; the rest get iconSoul[6]. For example, current level 5 in grade 2
		/// with grade-2 entries at levels 4, 5 and 6 gives two grade icons and one iconSoul[6]
		/// icon.
		/// </summary>
		private void SetSoulLine(UnitVO unitVO)
		{
			foreach (Transform tf in _soulIconParent)
			{
				// Unity's Destroy takes effect at the end of the frame, so deleting children while
				// iterating over them does not change this loop.
				Destroy(tf.gameObject);
			}
			// The enhancement code maps to a level, and that level is the key into the grade
			// master.
			var nowEnhancementGrade = App.core.enhancemetnGradeMasterDic[ App.core.enhancementMasterDic[unitVO.enhancement_code].level];
			var enhancementGradeList = App.core.enhancemetnGradeMasterDic.Values.Where(vo => vo.grade == nowEnhancementGrade.grade).ToList();
			var sceneLoader = SceneLoader.Instance;
			foreach (var enhancementGrade in enhancementGradeList)
			{
				var icon = Instantiate<GameObject>(_soulIconPrefab);
				var path = sceneLoader.uiAssets.iconSoul[6];
				if (nowEnhancementGrade.level >= enhancementGrade.level)
				{
					path = sceneLoader.uiAssets.iconSoul[nowEnhancementGrade.grade];
				}

				icon.FindDeep("Image").GetComponent<RawImage>().texture = path;
				// Passing false keeps the prefab's local layout inside the icon row.
				icon.transform.SetParent(_soulIconParent,false);
			}
		}
	}
}
