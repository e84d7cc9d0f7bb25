/*
 * Turns passive ability records into display lines for key rings, key ring masters, avatars and
 * emblems. Each SetAbility overload gathers the matching PassiveAbilityMasterVO entries.
 * SetAdditionalAbilityText then parses their comma-separated descriptions into name, value and
 * unit, sums the values of repeated names, and adds special descriptions as name-only entries.
 * CreateAbilityList replaces the list rows with one text row per entry, keeping the first child as
 * a fixed element. CreateOneLineAbilityList uses the same parsing to build one comma-joined
 * string.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using System;
using System.Text.RegularExpressions;
using Scenes;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
    public class KeyRingAbilityModule : MonoBehaviour
    {

		[SerializeField]private GameObject _abilityTextPrefab;
		[SerializeField]private Transform _abilityList;

		public void SetAbility(KeyRingVO keyRingVO)
		{
			// Resets the list's anchored position before rebuilding, so a reused list does not
			// keep an old offset.
			_abilityList.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

			var abilitys = new List<PassiveAbilityMasterVO>();

			foreach (var code in keyRingVO.passiveAbilityCodes)
			{
				PassiveAbilityMasterVO ability = App.core.passiveAbilityMasterDic[code];
				if (ability != null) abilitys.Add(ability);
			}

			var abilityDic = SetAdditionalAbilityText(abilitys);

			CreateAbilityList(_abilityList, _abilityTextPrefab, abilityDic);
		}

		public void SetAbility(KeyRingMasterVO keyRingMasterVO)
		{
			_abilityList.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

			var abilitys = new List<PassiveAbilityMasterVO>();
			if (App.core.passiveAbilityMasterDic.ContainsKey(keyRingMasterVO.first_passive_ability_code))
			{
				abilitys.Add(App.core.passiveAbilityMasterDic[keyRingMasterVO.first_passive_ability_code]);
			}
			if (App.core.passiveAbilityMasterDic.ContainsKey(keyRingMasterVO.second_passive_ability_code))
			{
				abilitys.Add(App.core.passiveAbilityMasterDic[keyRingMasterVO.second_passive_ability_code]);
			}

			var abilityDic = SetAdditionalAbilityText(abilitys);

			CreateAbilityList(_abilityList, _abilityTextPrefab, abilityDic);
		}

		public void SetAbility(AvatarMasterVO avatarMasterVO)
		{
			_abilityList.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

			var abilitys = new List<PassiveAbilityMasterVO>();
			if (App.core.passiveAbilityMasterDic.ContainsKey(avatarMasterVO.passive_ability_code))
			{
				abilitys.Add(App.core.passiveAbilityMasterDic[avatarMasterVO.passive_ability_code]);
			}

			var abilityDic = SetAdditionalAbilityText(abilitys);

			CreateAbilityList(_abilityList, _abilityTextPrefab, abilityDic);
		}

		public void SetAbility(EmblemMasterVO emblemMasterVO, bool roleBonus = false)
		{
			_abilityList.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

			var abilitys = new List<PassiveAbilityMasterVO>();
			// roleBonus selects the role ability code instead of the normal one.
			var code = (!roleBonus) ? emblemMasterVO.normal_passive_ability_code : emblemMasterVO.role_passive_ability_code;
			if (App.core.passiveAbilityMasterDic.ContainsKey(code))
			{
				abilitys.Add(App.core.passiveAbilityMasterDic[code]);
			}

			var abilityDic = SetAdditionalAbilityText(abilitys);

			CreateAbilityList(_abilityList, _abilityTextPrefab, abilityDic);
		}


		public string CreateOneLineAbilityList(List<PassiveAbilityMasterVO> passiveAbilityMasterVOs)
		{
			var abilityDic = SetAdditionalAbilityText(passiveAbilityMasterVOs);

			string abilityText = string.Empty;
			foreach (var item in abilityDic)
			{
				if (!item.Value.isSpecialAbility)
				{
					// Positive values get a plus sign: name "ATK" with value 10 and unit "%" gives
					// "ATK+10%,". Special entries show the name alone.
					abilityText += item.Key + item.Value.value.ToString("+#.#;-#.#") + item.Value.unit + ",";
				}
				else
				{
					abilityText += item.Key + ",";
				}
			}

			// Drops the trailing comma; an empty dictionary yields an empty string.
			return (abilityText.Length == 0) ? string.Empty : abilityText.Remove(abilityText.Length - 1);
		}

		/// <summary>
		/// 追加テキスト（＋10％、ダメージ大幅上昇等）
		/// </summary>
		private Dictionary<string,Produce.KeyRingAbilityText> SetAdditionalAbilityText(List<PassiveAbilityMasterVO> passiveAbilityMasterVO)
		{
            var abilitys = new Dictionary<string, Produce.KeyRingAbilityText>();
			
			//整数文字列以外を判別するための正規表現
			var regex = new Regex("[^0-9.+-]");
			foreach (var ability in passiveAbilityMasterVO)
			{
				//カンマ区切りで分ける
				var descriptions = ability.description.Split(',');
				// Names from special_description carry no value and become separate entries.
				var special_descriptions = ability.special_description.Split(',');
				
				foreach (var description in descriptions)
				{
					if (string.IsNullOrEmpty(description)) continue;
					
					//特殊（全角＋⇒半角＋、全角ー⇒半角ー）変換する
					var normalizeDescription =
						System.Text.RegularExpressions.Regex.Replace (description, "＋", "+");
					// Both replacements swap one character for one, so normalizeDescription and
					// description keep the same length and an index into one fits the other.
					normalizeDescription = 
						System.Text.RegularExpressions.Regex.Replace (normalizeDescription, "ー", "-");

					//描写を数値以外と数値に分ける
					var num = regex.Replace(normalizeDescription,string.Empty);
					// The name is the text before the number with spaces removed: "ATK +10%" gives
					// num "+10" at index 4 and name "ATK".
					var str = description.Substring(0,normalizeDescription.IndexOf(num)).Replace(" ",string.Empty);

					//辞書で変換するもの（例：アミュレットボーナス->魔具ボーナス）
					string adjust;
					// variantList maps alternative names onto one shared name, so both merge into
					// a single entry.
					if (PassiveAbilityMasterVO.variantList.TryGetValue(str, out adjust)) str = adjust;
					
					//数値、単位、能力名を登録
					if (abilitys.ContainsKey(str))
					{
						float parseFloat;
						if (float.TryParse(num, out parseFloat))
						{
							// A repeated name adds its value to the earlier entry, and text that
							// does not parse adds nothing. The unit is not read again, so the
							// first entry's unit stays.
							abilitys[str].value += parseFloat;
						}
					}
					else
					{
						float value;
						var abilityText = new Produce.KeyRingAbilityText();
						if (float.TryParse(num, out value)) abilityText.value = value;

						int parseInt;
						// Walks back from the end, taking every trailing non-digit as the unit,
						// and stops at the last digit: "+10%" gives "%" and "+1.5pt" gives "pt".
						// If there is no digit at all, the whole description becomes the unit.
						for (int i = 1; i <= normalizeDescription.Length; i++)
						{
							if (!int.TryParse(normalizeDescription.Substring(normalizeDescription.Length - i, 1), out parseInt))
							{
								abilityText.unit = normalizeDescription.Substring(description.Length - i);
								continue;
							}
							break;
						}

						abilitys.Add(str, abilityText);
					}
				}
				
				//特殊能力をセットする場合
				foreach (var special_description in special_descriptions)
				{
					if (string.IsNullOrEmpty(special_description)) continue;
					var speacialAbilityText = new Produce.KeyRingAbilityText();
					speacialAbilityText.isSpecialAbility = true;
					// Dictionary.Add throws ArgumentException if this text is already a key,
					// including a name taken from a description.
					abilitys.Add(special_description, speacialAbilityText);
				}
			}
			return abilitys;
		}

		private void CreateAbilityList(Transform content, GameObject prefab, Dictionary<string,Produce.KeyRingAbilityText> abilityDictionary)
		{
			// DestroyImmediate removes the child at once, so childCount falls on each pass while
			// child 0 is kept.
			while (content.childCount > 1)
			{
				DestroyImmediate(content.GetChild(1).gameObject);
			}

			// An empty result still shows one row with a fixed "none" text.
			if (abilityDictionary.Count == 0)
			{
				var abilityText = "なし";
				var go = (GameObject)Instantiate(prefab);
				go.GetComponent<Text>().text = abilityText;
				go.SetActive(true);
				go.transform.SetParent(content, false);
			}
			
			foreach (var ability in abilityDictionary)
			{
				string s;
				if (!ability.Value.isSpecialAbility)
				{
					// Floors to one decimal before formatting: 12.37 becomes 12.3, and -1.25
					// becomes -1.3.
					float value = Mathf.Floor(ability.Value.value * 10f) / 10f;
					s = ability.Key + value.ToString("+#.#;-#.#") + ability.Value.unit;
				}
				else
				{
					s = ability.Key;
				}
				
				var go = (GameObject)Instantiate(prefab);
				go.GetComponent<Text>().text = s;
				go.SetActive(true);
				go.transform.SetParent(content, false);
			}
		}

		/// <summary>
		/// Same removal as in CreateAbilityList, without adding rows.
		/// </summary>
		public void ClearAbilityList()
		{
			while (_abilityList.childCount > 1)
			{
				DestroyImmediate(_abilityList.GetChild(1).gameObject);
			}
		}

	}
}
