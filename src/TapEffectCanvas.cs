/*
 * Spawns the effect prefab inside this canvas wherever a touch begins, removing each copy after
 * one second; enableEffect stops new spawns.
 */
using UnityEngine;

public class TapEffectCanvas : MonoBehaviour
{
	[SerializeField] private GameObject canvasEffectPrefab;
	private bool _enableEffect = true;
	public bool enableEffect
	{
		set
		{
			_enableEffect = value;
		}
	}

	private void Update()
	{
		if( !_enableEffect )
		{
			return;
		}

		if( Input.touchCount > 0 ) {
            if (Input.GetTouch (0).phase == TouchPhase.Began) {
				Vector2 canvasPos;
				Vector2 screenPos = new Vector2( Input.mousePosition.x, Input.mousePosition.y );
				// Only spawns when the point converts into this object's RectTransform, using
				// Camera.main.
				if( RectTransformUtility.ScreenPointToLocalPointInRectangle( transform as RectTransform, screenPos, Camera.main, out canvasPos ) ) {
					var effect = Instantiate( canvasEffectPrefab ).transform as RectTransform;
					effect.SetParent( transform, false );
					effect.localPosition = canvasPos;
					Destroy( effect.gameObject, 1.0f );
                }
            }
		}
	}
}
