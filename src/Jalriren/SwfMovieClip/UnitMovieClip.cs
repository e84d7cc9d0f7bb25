using UnityEngine;

namespace Jalriren.SwfMovieClip
{
	/// <summary>
	/// Clip player of a character chip, with the state materials of the battle (frozen, stone,
	/// sleep) drawn over its frames.
	/// </summary>
	public abstract class UnitMovieClip : MovieClip
	{
		[SerializeField]
		private Material _frozenMaterial;
		[SerializeField]
		private Material _stoneMaterial;
		[SerializeField]
		private Material _sleepMaterial;

		/// <summary>
		/// Image name of the chip shown, which names its prefab; null before Initialize.
		/// </summary>
		public string currentTexture
		{
			get { return _asset == null ? null : _asset.name; }
		}

		/// <summary>
		/// Whether a chip has been given, so the clip can play.
		/// </summary>
		public bool IsReadyCheck()
		{
			return _asset != null;
		}

		public void SetFrozenMaterial()
		{
			SetRenderMaterial(_frozenMaterial);
		}

		public void SetStoneMaterial()
		{
			SetRenderMaterial(_stoneMaterial);
		}

		public void SetSleepMaterial()
		{
			SetRenderMaterial(_sleepMaterial);
		}

		public void SetDefaultMaterial()
		{
			SetDefaultRenderMaterial();
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
