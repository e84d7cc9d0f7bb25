/*
 * Shows a battle background by loading a named texture from BattleAssets into a RawImage in Init,
 * and clears it in Dispose.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.Battle
{
	public class BackgroundField : MonoBehaviour
	{
		public RawImage fieldImage;

		public void Init(string battleFieldName)
		{
			Texture2D fieldTexture = BattleAssets.Instance.GetAsset<Texture2D>(battleFieldName);

			if (fieldTexture == null)
			{
				Debug.unityLogger.LogError("Error", "not found battle field prefab");
			}

			// This also runs after a failed lookup, so a missing texture leaves the image blank.
			fieldImage.texture = fieldTexture;
		}

		public void ShowTargetMask()
		{

		}

		public void HideTargetMask()
		{

		}

		public void Dispose()
		{
			fieldImage.texture = null;
		}
	}
}
