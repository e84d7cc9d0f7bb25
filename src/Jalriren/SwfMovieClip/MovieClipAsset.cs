using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalriren.SwfMovieClip
{
	/// <summary>
	/// Clip data of one chip converted from a SWF, kept on the chip prefab: the sheet texture and
	/// its material, every frame as a UV rect of the sheet, and the labels that name runs of
	/// frames ("walk_f", "attack_f" …). The prefab is named after the chip's image.
	/// </summary>
	public class MovieClipAsset : MonoBehaviour
	{
		[Serializable]
		public class Label
		{
			public string name;
			public int startFrame;
			public int frameCount;
		}

		public Texture2D texture;
		public Material material;
		/// <summary>
		/// Frames per second at speed 1.
		/// </summary>
		public int frameRate = 24;
		public List<Rect> frames;
		public List<Label> labels;

		/// <summary>
		/// null when the clip has no label of that name.
		/// </summary>
		public Label FindLabel(string labelName)
		{
			return labels.Find(label => label.name == labelName);
		}
	}
}
