/*
 * Charges the star gauge for a given rarity, then reports back. Initialize caches each star's
 * LightFrame and gauge mask, then starts one charge coroutine per star up to the rarity, each
 * staggered 0.2 s. The last star's coroutine lights all charged frames, scales the background and
 * calls onClose. Rarity must be 5 or less with all five stars assigned. At rarity 0 no coroutine
 * runs and onClose is never called.
 */
using System.Collections;
using UnityEngine;
using Jalriren.Core;
using Jalriren.Sound;
using AudioContainer=Jalriren.Sound.SEContainer;

namespace Scenes.UnitMenu
{
	public class StarModule : MonoBehaviour
	{
		const int MAX_STAR_NUM = 5;

		const float STAR_CHARGE_TIME = 1f;

		const float NEXT_STAR_TIME = 0.2f;

		const float MOVE_BG_TIME = 0.5f;

		[SerializeField]
		GameObject _starsBG;

		[SerializeField]
		AudioContainer _evolveSE2;

		int _rarity;

		System.Action _onClose;

		[SerializeField]
		GameObject[] _stars = new GameObject[MAX_STAR_NUM];

		//白い四角
		GameObject[] _starLightFrame = new GameObject[MAX_STAR_NUM];

		GameObject[] _starMask = new GameObject[MAX_STAR_NUM];


		public void Initialize(int rarity, System.Action onClose)
		{
			_rarity = rarity;
			_onClose = onClose;

			for (var i = 0; i < MAX_STAR_NUM; i++)
			{
				_starLightFrame[i] = _stars[i].transform.Find("LightFrame").gameObject;
				_starLightFrame[i].SetActive(false);

				_starMask[i] = _stars[i].transform.Find("gauge").Find("Mask").gameObject;


			}
			// Example for rarity 3: the stars start after 0.5, 0.7 and 0.9 s.
			for (int i = 0; i < _rarity; ++i)
			{

				StartCoroutine(SetChargeStar(i, STAR_CHARGE_TIME, NEXT_STAR_TIME * i + 0.5f));
			}
		}

		/// <summary>
		/// Each frame removes deltaTime/time of alpha until it reaches 0. This needs a CanvasGroup
		/// on this object.
		/// </summary>
		public IEnumerator FadeOut(float time)
		{
			yield return new WaitWhile(() =>
				{
					gameObject.GetComponent<CanvasGroup>().alpha -= Time.deltaTime/time;

					return gameObject.GetComponent<CanvasGroup>().alpha > 0;
				});
		}

		//key 触ったstarのINT duration 必要秒数   waittime 待ち時間、間隔
		IEnumerator SetChargeStar(int key, float duration, float waitTime)
		{
			// This line runs before the first yield, so every star's stop happens during
			// Initialize rather than between stars.
			SoundManager.Instance.StopSE();

			yield return new WaitForSeconds(waitTime); 

			_evolveSE2.PlaySE();
			// Sliding the mask by (600,200) over the charge duration reveals the gauge fill.
			var moveVec = new Vector3(600f, 200f, 0f);

			Vector2 movePos = _starMask[key].transform.localPosition + moveVec;
			//LocalがtransformのGoktween拡張使用
			_starMask[key].transform.localPositionTo(duration, movePos);


			// Only the last star finishes the sequence. For rarity 3 the frames appear at 1.9 s
			// and onClose runs at 2.9 s.
			if (key == _rarity - 1)
			{
				//星が溜まり終わったら、LightFrameの生成
				yield return new WaitForSeconds(duration);

				for (var i = 0; i < _rarity; ++i)
				{
					_starLightFrame[i].SetActive(true);
					_starLightFrame[i].transform.scaleFrom(duration / 2, new Vector2(0, 0));
				}
					
				yield return new WaitForSeconds(duration);

				_starsBG.transform.scaleTo(MOVE_BG_TIME, Vector3.one);

				// onClose is invoked without a null check, so Initialize needs a non-null action.
				_onClose();
			}
		}
	}
}
