/*
 * Animates stat-gain labels. Awake caches a mask object and a Text for each of the nine stat
 * names, found as children named "<stat>_Mask" and "<stat>_Text". Initialize writes "+value" into
 * each text, hides stats whose text reads zero, and starts one coroutine for each shown stat. Each
 * coroutine waits for its staggered delay, then widens that stat's mask from 0 to MASK_WIDTH_SIZE.
 * Awake must have run before Initialize, because Initialize reads both caches.
 */
using System.Collections;
using System.Collections.Generic;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
	public class StatusAllocation : MonoBehaviour {
		private const int MASK_WIDTH_SIZE = 71;
		private const int MASK_HEIGHT_SIZE = 28;

		/// <summary>
		/// Keys for both caches; their order also sets the order in which the stats appear.
		/// </summary>
		private string[] _statusValues = new string[] { "HP", "MP", "Atk", "MagicAtk", "Def", "MagicDef", "Mind", "Agility", "DoubleRatio" };
		private Dictionary<string, GameObject> _statusMask = new Dictionary<string, GameObject>();
		private Dictionary<string, Text> _statusText = new Dictionary<string, Text>();

		private void Awake()
		{
			for (int i = 0; i < _statusValues.Length; i++)
			{
				_statusMask.Add(_statusValues[i], transform.FindDeep(_statusValues[i] + "_Mask", true));
				// Masks start hidden and are shown only when that stat's animation begins.
				_statusMask[_statusValues[i]].SetActive(false);
			}

			for (int i = 0; i < _statusValues.Length; i++)
			{
				var goName = _statusValues[i] + "_Text";
				var text = FindTextComponent(goName);
				_statusText.Add(_statusValues[i], text);
			}

		}

		/// <summary>
		/// Returns null when the child is absent; Initialize then skips that stat.
		/// </summary>
		private Text FindTextComponent(string goName)
		{
			var go = this.transform.FindDeep(goName, true);
			if (go == null)
			{
				return null;
			}
			return go.GetComponent<Text>();
		}

		public void Initialize(StatusVO statusVO, float duration, float timeLag)
		{
			if (_statusText["HP"] != null)
			{
				_statusText["HP"].text = ("+" + statusVO.hp);
			}
			if (_statusText["MP"] != null)
			{
				_statusText["MP"].text = ("+" + statusVO.mp);
			}
			if (_statusText["Atk"] != null)
			{
				_statusText["Atk"].text = ("+" + statusVO.physical_offence);
			}
			if (_statusText["Def"] != null)
			{
				_statusText["Def"].text = ("+" + statusVO.physical_defence);
			}
			if (_statusText["MagicAtk"] != null)
			{
				_statusText["MagicAtk"].text = ("+" + statusVO.magical_offence);
			}
			if (_statusText["MagicDef"] != null)
			{
				_statusText["MagicDef"].text = ("+" + statusVO.magical_defence);
			}
			if (_statusText["Mind"] != null)
			{
				_statusText["Mind"].text = ("+" + statusVO.mind);
			}
			if (_statusText["Agility"] != null)
			{
				_statusText["Agility"].text = ("+" + statusVO.agility);
			}
			if (_statusText["DoubleRatio"] != null)
			{
				// The double ratio is shown divided by ten, with a percent sign.
				_statusText["DoubleRatio"].text = ("+" + (statusVO.double_ratio / 10) + "%");
			}
			
			// Only shown stats advance count, so delays stay evenly spaced: with a timeLag of 0.1,
			// the third shown stat starts at 0.2 s, however many zero stats were skipped.
			var count = 0;
			for (int i = 0; i < _statusValues.Length; i++)
			{
				if (_statusText[_statusValues[i]] == null)
				{
					continue;
				}
				if (_statusText[_statusValues[i]].text == "+0" || _statusText[_statusValues[i]].text == "+0%")
				{
					_statusText[_statusValues[i]].enabled = false;
					_statusMask[_statusValues[i]].SetActive(false);
				}
				else
				{
					StartCoroutine(SetDiffStatus(i, duration, timeLag * count));
					count++;
				}
			}
		}

		/// <summary>
		/// key is an index into _statusValues. Each frame the mask width is 71 × elapsed / duration
		/// at a fixed height of 28; with a duration of 0.2, 0.1 s in gives a width of 35.5.
		/// </summary>
		private IEnumerator SetDiffStatus(int key, float duration, float waitTime)
		{
			yield return new WaitForSeconds(waitTime);
			_statusMask[_statusValues[key]].SetActive(true);
			var time = 0f;
			while (time < duration)
			{
				time += Time.deltaTime;
				// カウント
				_statusMask[_statusValues[key]].GetRectTransform().sizeDelta
					= new Vector2(MASK_WIDTH_SIZE * (time / duration), MASK_HEIGHT_SIZE);
				yield return null;
			}
		}
	}
}
