using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SwfMovieClip
{
	/// <summary>
	/// Plays the labels of a MovieClipAsset on the RawImage on this object (UI) or else on its
	/// renderer (a quad in the field). Frames advance in Update at the clip's frame rate times
	/// the speed given to GotoAndPlay. A label the clip lacks has no frames: played once it ends
	/// on the next frame, looped it stays still.
	/// </summary>
	public abstract class MovieClip : MonoBehaviour
	{
		protected MovieClipAsset _asset;

		private RawImage _rawImage;
		private Renderer _renderer;

		private MovieClipAsset.Label _label;
		private int _frame;
		private float _frameTime;
		private float _speed = 1f;
		private bool _loop;
		private bool _isPlaying;
		private bool _reverse;
		private Action _onComplete;

		/// <summary>
		/// The label last given to GotoAndPlay, null after Initialize or Clear.
		/// </summary>
		public string currentLabel { get; private set; }

		/// <summary>
		/// Draws the frames mirrored left to right.
		/// </summary>
		public bool reverse
		{
			get { return _reverse; }
			set
			{
				_reverse = value;
				ApplyFrame();
			}
		}

		public bool isPlaying
		{
			get { return _isPlaying; }
		}

		/// <summary>
		/// Shows the clip of asset, stopped, with no label chosen yet.
		/// </summary>
		public void Initialize(MovieClipAsset asset)
		{
			Clear();
			_asset = asset;
			if (_asset == null) return;

			_rawImage = GetComponent<RawImage>();
			if (_rawImage != null)
			{
				_rawImage.texture = _asset.texture;
				_rawImage.enabled = true;
			}
			else
			{
				_renderer = GetComponent<Renderer>();
				if (_renderer != null)
				{
					SetDefaultRenderMaterial();
					_renderer.enabled = true;
				}
			}
		}

		/// <summary>
		/// Plays label from its first frame. onComplete runs when the last frame has passed: once
		/// and then the clip stops on that frame, or at the end of every pass when looping.
		/// </summary>
		public void GotoAndPlay(string label, bool loop = true, float speed = 1f, Action onComplete = null)
		{
			currentLabel = label;
			_label = FindLabel(label);
			_frame = 0;
			_frameTime = 0f;
			_loop = loop;
			_speed = speed;
			_onComplete = onComplete;
			_isPlaying = true;
			ApplyFrame();
		}

		/// <summary>
		/// Holds the current frame; no completion is reported.
		/// </summary>
		public void Stop()
		{
			_isPlaying = false;
		}

		/// <summary>
		/// Stops and empties the clip, which shows nothing until the next Initialize.
		/// </summary>
		public void Clear()
		{
			Stop();
			_asset = null;
			_label = null;
			_onComplete = null;
			currentLabel = null;
			if (_rawImage != null)
			{
				_rawImage.texture = null;
				_rawImage.enabled = false;
			}
			if (_renderer != null)
			{
				_renderer.enabled = false;
			}
		}

		protected virtual MovieClipAsset.Label FindLabel(string label)
		{
			return _asset == null ? null : _asset.FindLabel(label);
		}

		protected virtual void Update()
		{
			if (!_isPlaying) return;

			var frameCount = _label == null ? 0 : _label.frameCount;
			if (frameCount == 0 && _loop) return;

			var frameRate = _asset == null ? 0 : _asset.frameRate;
			_frameTime += Time.deltaTime * frameRate * _speed;
			var advance = (int)_frameTime;
			_frameTime -= advance;

			var next = _frame + advance;
			if (next < frameCount)
			{
				_frame = next;
				ApplyFrame();
				return;
			}

			// The last frame has passed.
			var onComplete = _onComplete;
			if (_loop)
			{
				_frame = next % frameCount;
			}
			else
			{
				_frame = Mathf.Max(frameCount - 1, 0);
				_isPlaying = false;
				_onComplete = null;
			}
			ApplyFrame();
			if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Draws through source. A renderer gets a copy carrying the clip's sheet, so the frame
		/// rect set on it stays this clip's own.
		/// </summary>
		protected void SetRenderMaterial(Material source)
		{
			if (_rawImage != null)
			{
				_rawImage.material = source;
			}
			else if (_renderer != null && source != null)
			{
				var material = new Material(source);
				if (_asset != null)
				{
					material.mainTexture = _asset.texture;
				}
				_renderer.material = material;
				ApplyFrame();
			}
		}

		/// <summary>
		/// Back to plain drawing: the UI default on a RawImage, the clip's material on a renderer.
		/// </summary>
		protected void SetDefaultRenderMaterial()
		{
			if (_rawImage != null)
			{
				_rawImage.material = null;
			}
			else if (_asset != null)
			{
				SetRenderMaterial(_asset.material);
			}
		}

		private void ApplyFrame()
		{
			if (_asset == null || _label == null) return;
			var index = _label.startFrame + _frame;
			if (index < 0 || index >= _asset.frames.Count) return;

			var uv = _asset.frames[index];
			if (_reverse)
			{
				uv = new Rect(uv.xMax, uv.y, -uv.width, uv.height);
			}
			if (_rawImage != null)
			{
				_rawImage.uvRect = uv;
			}
			else if (_renderer != null)
			{
				_renderer.material.mainTextureOffset = uv.position;
				_renderer.material.mainTextureScale = uv.size;
			}
		}
	}
}
