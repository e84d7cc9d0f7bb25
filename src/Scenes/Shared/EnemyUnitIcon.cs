using System;
using System.Collections.Generic;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Icon of an enemy unit: its small monster icon in the child "Icon".
	/// </summary>
	public class EnemyUnitIcon : MonoBehaviour
	{
		private RawImage _iconRawImage;
		private RawImage iconRawImage
		{
			get
			{
				if (_iconRawImage == null)
				{
					var go = this.FindDeep("Icon");
					if (go != null)
					{
						_iconRawImage = go.GetComponent<RawImage>();
					}
				}
				return _iconRawImage;
			}
		}

		private List<IDisposable> _loadSubs;

		public void Initialize(EnemyUnitMasterVO enemyUnitMasterVO)
		{
			SetFaceIcon(enemyUnitMasterVO);
		}

		/// <summary>
		/// Loads the enemy's icon. The image stays hidden until it arrives, and a load still
		/// pending for an earlier enemy is dropped.
		/// </summary>
		public void SetFaceIcon(EnemyUnitMasterVO enemyUnitMasterVO)
		{
			DisposeLoadSubscription();
			if (iconRawImage == null) return;

			var path = enemyUnitMasterVO.icon_path;
			iconRawImage.enabled = false;
			_loadSubs = Jalriren.Core.SceneLoader.Instance.LoadAssetBundlesAsync(new List<string> { path }, assets =>
			{
				if (this != null)
				{
					iconRawImage.texture = (Texture2D)assets[path];
					iconRawImage.enabled = true;
				}
				DisposeLoadSubscription();
			});
		}

		private void DisposeLoadSubscription()
		{
			if (_loadSubs != null)
			{
				foreach (var sub in _loadSubs)
				{
					if (sub != null)
						sub.Dispose();
				}
				_loadSubs = null;
			}
		}

		private void OnDestroy()
		{
			DisposeLoadSubscription();
		}
	}
}
