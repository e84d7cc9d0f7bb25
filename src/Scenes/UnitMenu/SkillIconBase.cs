/*
 * Shared base for skill icon views. SetSkillListItem finds named children under a given object and
 * fills in the icon from an asynchronous asset load, the MP and recast values, and up to three
 * attack-type icons. Attributes are condensed first: a skill with every code in allAttrs shows a
 * single "all" icon, and one with every code in magicAttrs shows a single "magic" icon. Otherwise
 * each nonzero code gets its own icon. Load subscriptions build up in _loadSubscriptions until
 * Dispose is called.
 */
using Jalriren.Core;
using Jalriren.VO;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
	public class SkillIconBase : MonoBehaviour
	{
		[SerializeField]
		protected Texture _iconNone;

		protected List<IDisposable> _loadSubscriptions = new List<IDisposable>();

		/// <summary>
		/// Negative values lie outside the attribute codes the switch handles, so the two combined
		/// icons cannot clash with a real code.
		/// </summary>
		private const int magicAttrCode = -10;
		private const int allAttrCode = -11;
		
		private List<int> magicAttrs = new List<int> { 10, 11, 12, 20, 21 };
		private List<int> allAttrs = new List<int> { 1, 2, 3, 10, 11, 12, 20, 21 };


		protected void SetSkillListItem(GameObject go, ActiveAbilityMasterVO vo)
		{
			var image = go.FindDeep("SkillIcon").GetComponent<RawImage>();
			// Stays hidden until the load callback sets the new texture and re-enables it.
			image.enabled = false; ;
			IDisposable sub = SceneLoader.Instance.LoadAssetBundleAsync(vo.icon_image_path, (asset) =>
			{
				image.enabled = true;
				image.texture = (Texture2D)asset;
			});
			_loadSubscriptions.Add(sub);


			GameObject objMP = go.FindDeep("MPValue");
			// The MP and CT children are optional; objects without them are skipped.
			if (objMP != null)
			{
				objMP.GetComponent<Text>().text = vo.mp.ToString();
			}

			GameObject objCT = go.FindDeep("CTValue");
			if (objCT != null)
			{
				objCT.GetComponent<Text>().text = vo.recast_sec.ToString();
			}


			SetSkillTypeIcon(go, vo);
		}

		protected void SetSkillTypeIcon(GameObject go, ActiveAbilityMasterVO vo)
		{
			var icons = go.FindDeep("SkillType").gameObject;

			var attrCodes = GetAttrCode(vo.attack_attrs);
			var enableAttrCode = attrCodes.Where(attrs => attrs != 0).ToList();

			// Slots past the condensed list get _iconNone; with codes [10, 20], Image3 is empty. A
			// code the switch does not list leaves its slot's texture as it was.
			for (var i = 0; i < 3; i++)
			{
				var skillTypeImage = icons.FindDeep("Image" + (i + 1), true).GetComponent<RawImage>();

				if (i >= enableAttrCode.Count)
				{
					skillTypeImage.texture = _iconNone;
					continue;
				}

				skillTypeImage.gameObject.SetActive(true);
				var attrVO = enableAttrCode[i];
				switch (attrVO)
				{
					case 1:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrCrash;
						break;
					case 2:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrCut;
						break;
					case 3:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrPierce;
						break;
					case 10:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrFire;
						break;
					case 11:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrWater;
						break;
					case 12:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrWind;
						break;
					case allAttrCode:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrAll;
						break;
					case magicAttrCode:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrMagic;
						break;
					case 20:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrLight;
						break;
					case 21:
						skillTypeImage.texture = SceneLoader.Instance.uiAssets.iconAttrDark;
						break;
					default:
						break;
				}
			}
		}

		private List<int> GetAttrCode(List<int> bonus_attrs)
		{
			var attrCode = new List<int>();
			if(bonus_attrs.Count > 0){
				// The full set is tested before the magic subset. allAttrs contains every magic
				// code, so a skill with all attributes would otherwise get the magic icon.
				if (allAttrs.FindAll((a) =>
				{
					return bonus_attrs.Contains(a);
				}).Count == allAttrs.Count)
				{
					attrCode.Add(allAttrCode);
					return attrCode;
				}
				if (magicAttrs.FindAll((a) =>
				{
					return bonus_attrs.Contains(a);
				}).Count == magicAttrs.Count)
				{
					attrCode.Add(magicAttrCode);
					return attrCode;
				}
				// With no full-set match the input list is returned as is; the caller filters out
				// zero codes. An empty input gives a new empty list.
				return bonus_attrs;  
			}
			return attrCode;
		}

		public void Dispose()
		{
			foreach (var subscription in _loadSubscriptions)
			{
				if (subscription != null) subscription.Dispose();
			}
		}
	}
}
