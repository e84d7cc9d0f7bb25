using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.UI
{
	/// <summary>
	/// Shows an image downloaded from a URL (banners) in the RawImage on this object. The image
	/// stays hidden until the download succeeds; Dispose drops it and any download still running.
	/// </summary>
	[RequireComponent(typeof(RawImage))]
	public class WWWTexture : MonoBehaviour
	{
		private RawImage _rawImage;
		private Coroutine _coroutine;
		private Texture _texture;

		private RawImage rawImage
		{
			get
			{
				if (_rawImage == null) {
					_rawImage = GetComponent<RawImage>();
				}
				return _rawImage;
			}
		}

		public void SetTexture(string url)
		{
			Dispose();
			if (string.IsNullOrEmpty(url) || !gameObject.activeInHierarchy) return;
			_coroutine = StartCoroutine(Load(url));
		}

		private IEnumerator Load(string url)
		{
			rawImage.enabled = false;
			using (var www = new WWW(url)) {
				yield return www;
				_coroutine = null;
				if (!string.IsNullOrEmpty(www.error)) {
					Debug.LogWarning("WWWTexture: " + url + " " + www.error);
					yield break;
				}
				_texture = www.texture;
				rawImage.texture = _texture;
				rawImage.enabled = true;
			}
		}

		public void Dispose()
		{
			if (_coroutine != null) {
				StopCoroutine(_coroutine);
				_coroutine = null;
			}
			if (_texture != null) {
				rawImage.texture = null;
				Destroy(_texture);
				_texture = null;
			}
		}

		private void OnDestroy()
		{
			Dispose();
		}
	}
}
