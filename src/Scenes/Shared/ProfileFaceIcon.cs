/*
 * Shows a unit's face portrait on a RawImage and, in one overload, fills in a job attribute icon.
 * The portrait is built from an image asset and a mask asset, which are loaded together and
 * combined through a masking material. Awake looks up both child components once. Each
 * SetUnitFaceIcon call first disposes whatever load is held in _loadSubs, so at most one load is
 * tracked at a time. It then hides the image and starts the load, and the load callback shows the
 * image again and releases its own subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;
using System;
using System.Linq;

namespace Scenes.Shared
{
	public class ProfileFaceIcon : MonoBehaviour
	{
		RawImage _unitIconRawImage = null;
		JobAttrIcon _jobAttrIcon = null;
		/// <summary>
		/// Subscriptions returned by the pending asset load; null when no load is pending.
		/// </summary>
		List<IDisposable> _loadSubs = null;

		/// <summary>
		/// If a child named "UnitIcon" or "JobAttrIcon" is not found, the field stays null and the
		/// setter methods skip that part.
		/// </summary>
		void Awake()
		{
			var unitIconGO = this.FindDeep("UnitIcon");
			if (unitIconGO != null)
			{
				_unitIconRawImage = unitIconGO.GetComponent<RawImage>();
			}

			var jobAttrIconGO = this.FindDeep("JobAttrIcon");
			if (jobAttrIconGO != null)
			{
				_jobAttrIcon = jobAttrIconGO.GetComponent<JobAttrIcon>();
			}
		}

		public void SetUnitFaceIcon(int appearance_code)
		{
			if (_unitIconRawImage != null)
			{
				// Releases the previous request before a new one replaces _loadSubs.
				DisposeLoadSubscription();

				string imageName = UnitVO.GetImageNameFromAppearanceCode(appearance_code);
				// The image and its mask share one file name under two different base paths.
				string face_icon_image_path = AssetBundlePaths.face_icon_path + imageName;
				string face_icon_mask_path = AssetBundlePaths.face_icon_mask_path + imageName;

				var assetBundlePaths = new List<string>();
				assetBundlePaths.Add(face_icon_image_path);
				assetBundlePaths.Add(face_icon_mask_path);

				// Kept hidden until both textures arrive, so the portrait never shows without its
				// mask.
				_unitIconRawImage.enabled = false;
				_loadSubs = Jalriren.Core.SceneLoader.Instance.LoadAssetBundlesAsync(assetBundlePaths, (Dictionary<string, UnityEngine.Object> assets) =>
						{
							// Checked again because the callback runs later, and a destroyed Unity
							// component compares equal to null.
							if (_unitIconRawImage != null)
							{
								_unitIconRawImage.texture = (Texture2D)assets[face_icon_image_path];

								string shaderName = "UI/GradiateMask";
								var shader = Shader.Find(shaderName);
								// A new Material is created on every completed load.
								var mat = new Material(shader);
								mat.SetTexture("_MaskTex", (Texture2D)assets[face_icon_mask_path]);
								_unitIconRawImage.material = mat;

								_unitIconRawImage.enabled = true;
							}

							// The load has finished, so its subscriptions are released and
							// _loadSubs is reset to null.
							DisposeLoadSubscription();
							return;
						});
			}
		}

		/// <summary>
		/// Loads the portrait exactly as the int overload does, using the master's appearance_code.
		/// </summary>
		public void SetUnitFaceIcon(ShikihimeMasterVO shikihimeMasterVO, bool withJobIcon = false)
		{
			if (_unitIconRawImage != null)
			{
				DisposeLoadSubscription();

				string imageName = UnitVO.GetImageNameFromAppearanceCode(shikihimeMasterVO.appearance_code);
				string face_icon_image_path = AssetBundlePaths.face_icon_path + imageName;
				string face_icon_mask_path = AssetBundlePaths.face_icon_mask_path + imageName;

				var assetBundlePaths = new List<string>();
				assetBundlePaths.Add(face_icon_image_path);
				assetBundlePaths.Add(face_icon_mask_path);

				_unitIconRawImage.enabled = false;
				_loadSubs = Jalriren.Core.SceneLoader.Instance.LoadAssetBundlesAsync(assetBundlePaths, (Dictionary<string, UnityEngine.Object> assets) =>
						{
							if (_unitIconRawImage != null)
							{
								_unitIconRawImage.texture = (Texture2D)assets[face_icon_image_path];

								string shaderName = "UI/GradiateMask";
								var shader = Shader.Find(shaderName);
								var mat = new Material(shader);
								mat.SetTexture("_MaskTex", (Texture2D)assets[face_icon_mask_path]);
								_unitIconRawImage.material = mat;

								_unitIconRawImage.enabled = true;
							}

							DisposeLoadSubscription();
							return;
						});
			}

			// Runs even when the portrait image is missing. The job master is the first one whose
			// shikihime_code matches; if none matches, FirstOrDefault gives null and that null is
			// passed to SetData.
			if (_jobAttrIcon != null)
			{
				var jM = MasterVO.Instance.JobMasterVOs.FirstOrDefault(vo => vo.shikihime_code == shikihimeMasterVO.code);
				_jobAttrIcon.SetData(jM);
			}
		}

		/// <summary>
		/// Disposes each non-null subscription, then clears the list and sets it to null, so a
		/// second call does nothing.
		/// </summary>
		void DisposeLoadSubscription()
		{
			if (_loadSubs != null)
			{
				foreach (var sub in _loadSubs)
				{
					if (sub != null)
					{
						sub.Dispose();
					}
				}

				_loadSubs.Clear();
				_loadSubs = null;
			}
		}
	}
}
