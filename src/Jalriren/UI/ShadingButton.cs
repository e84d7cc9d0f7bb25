using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Jalriren.UI
{
	/// <summary>
	/// Button that darkens its graphics while held down or while not interactable, and reports
	/// press and release separately (hold-to-repeat counters use them) besides onClick.
	/// </summary>
	public class ShadingButton : Button, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField]
		Color _shadeColor = new Color(0.5f, 0.5f, 0.5f, 1f);

		public Action onPressed;
		public Action onReleased;

		Graphic[] _graphics;
		Color[] _baseColors;
		bool _isPressed;
		bool _isShaded;

		void Awake()
		{
			// The colours the prefab gives are the unshaded ones.
			_graphics = GetComponentsInChildren<Graphic>(true);
			_baseColors = new Color[_graphics.Length];
			for (int i = 0; i < _graphics.Length; i++) {
				_baseColors[i] = _graphics[i].color;
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (!interactable) return;
			_isPressed = true;
			UpdateShading();
			if (onPressed != null) {
				onPressed();
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			Release();
		}

		/// <summary>
		/// A press that is cut off by disabling the button still reports its release, so a
		/// held counter never keeps running.
		/// </summary>
		void OnDisable()
		{
			Release();
		}

		void LateUpdate()
		{
			if (_isPressed && !interactable) {
				Release();
			}
			UpdateShading();
		}

		void Release()
		{
			if (!_isPressed) return;
			_isPressed = false;
			UpdateShading();
			if (onReleased != null) {
				onReleased();
			}
		}

		void UpdateShading()
		{
			var shaded = _isPressed || !interactable;
			if (shaded == _isShaded || _graphics == null) return;
			_isShaded = shaded;
			for (int i = 0; i < _graphics.Length; i++) {
				if (_graphics[i] == null) continue;
				_graphics[i].color = shaded ? _baseColors[i] * _shadeColor : _baseColors[i];
			}
		}
	}
}
