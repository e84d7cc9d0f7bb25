/*
 * Flies each pattern-paper card along a curve into a shared destination once the intro animation
 * has finished. Start builds one curve per card. Update advances a shared time value by 1.25 per
 * second, so the flight lasts about 0.8 s. Past 0.3 it turns on the flash object supplied by
 * SetFlashAnimation. Past 1.01 it deactivates this object. SetFlashAnimation must be called before
 * Update reaches 0.3.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalriren.Util;


namespace Jalriren.SceneController
{
	public class EvolveKatagamiAnimation : MonoBehaviour {

		[SerializeField]
		List<RectTransform> _katagamiList;
		[SerializeField]
		RectTransform _destination;
		[SerializeField]
		GameObject _katagamiAnimationPrefab;

		Animator _animator;

		GameObject _flashAnimation;

		float _time = 0f;

		const float _speed = 1.25f;

		const float X_RANGE = 400;
		const float Y_RANGE = 200;

		List<Bezier> _createdBezier = new List<Bezier>();
	
		public void Start()
		{//アニメーションの初期位置決定

			//片側カードの生成

			foreach(var card in _katagamiList)
			{
				var obj = Instantiate(_katagamiAnimationPrefab);
				obj.transform.SetParent(card.transform, false);
				obj.AddComponent<RectTransform>();
				obj.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
			}

			// Only the first card's "base" Animator gates the start of the flight.
			_animator = _katagamiList[0].FindDeep("base").transform.GetComponent<Animator>();

			foreach(var card in _katagamiList)
			{

				var vec = card.anchoredPosition - _destination.anchoredPosition;

				// The control point lies on the far side of the card from the destination, so the
				// path first swings outward. Example: card (400,0) and destination (0,0) give
				// control (500,0).
				var controlpos = card.anchoredPosition + vec/4;

				// This local name hides the component's own gameObject inside the loop. It places
				// an empty RectTransform at the control point.
				var gameObject = new GameObject();
				gameObject.transform.SetParent(transform, false);
				gameObject.AddComponent<RectTransform>();
				gameObject.GetRectTransform().anchoredPosition = new Vector3(controlpos.x, controlpos.y, 0);
				gameObject.GetRectTransform().localScale = Vector3.one;

				Bezier velzier;
				// Both control points are the same, giving a single-bend curve from the card to
				// the destination.
				velzier= new Bezier(new Vector3(card.anchoredPosition.x, card.anchoredPosition.y, 0), controlpos, controlpos, _destination.anchoredPosition);
				_createdBezier.Add(velzier);

			}

		}

		public void Update()
		{   //アニメーションが終わったら 再生開始
			// normalizedTime below 1 means the first layer's current state has not played through
			// once.
			if(_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
			{
				return;
			}

			for(var i=0; i < _katagamiList.Count; i++)
			{
				if(_time > 1.01f)
				{
					gameObject.SetActive(false);
				}

				if(_time > 0.3f && !_flashAnimation.activeSelf)
				{
					_flashAnimation.SetActive(true);
				}

				//カード位置を、gameObjectのベジエ位置に
				if(_time > 1f)
				{
					// Past time 1 the curve is not sampled. Each card is pinned exactly on the
					// destination.
					_katagamiList[i].anchoredPosition = _destination.anchoredPosition;
				}
				else if(!_katagamiList[i].anchoredPosition.Equals(_destination.anchoredPosition))
				{
					var point = _createdBezier[i].GetPointAtTime(_time);
					_katagamiList[i].anchoredPosition = new Vector2(point.x, point.y);
				}
			}
				_time += Time.deltaTime * _speed;
		}

		public void SetFlashAnimation(GameObject go)
		{
			_flashAnimation = go;
		}


	}
}
