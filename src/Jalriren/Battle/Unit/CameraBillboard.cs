/*
 * Copies the main camera's rotation in LateUpdate so the object keeps facing the screen; with no
 * main camera it does nothing.
 */
using UnityEngine;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// 常にカメラの方を向かせる（板ポリのキャラやエフェクト用）
	/// </summary>
	public class CameraBillboard : MonoBehaviour
	{
		void LateUpdate()
		{
			Camera mainCamera = Camera.main;
			if (mainCamera == null)
			{
				return;
			}
			transform.rotation = mainCamera.transform.rotation;
		}
	}
}
