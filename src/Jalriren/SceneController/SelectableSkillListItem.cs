/*
 * Shows one selectable skill entry. SetData sets the cursor from the selection flag, keeps the
 * click callback and starts an asynchronous icon load whose subscription is stored in _loadSubs. A
 * click shows the cursor when the callback returns true and hides it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using System;
using System.Collections.Generic;

namespace Jalriren.SceneController
{
	public class SelectableSkillListItem : MonoBehaviour
	{

		[SerializeField]
		private RawImage _rawImage;

		[SerializeField]
		private GameObject _cursor;


		private System.Func<bool> _callback;

		private List<IDisposable> _loadSubs = new List<IDisposable>();


		public void SetData(ActiveAbilityMasterVO vo, System.Func<bool> callback, bool isSelected)
		{
			_cursor.SetActive(isSelected);
			_callback = callback;
			// Disposes the subscriptions from earlier SetData calls before adding the new load.
			Dispose();

			_loadSubs.Add(SceneLoader.Instance.LoadAssetBundleAsync(vo.icon_image_path, (asset) =>
			{
				_rawImage.texture = (Texture2D)asset;
			}));



		}

		public void OnClickButton()
		{
			if(_callback != null) _cursor.SetActive(_callback());
		}

		public void ClearCursor()
		{
			_cursor.SetActive(false);
		}

		public void Dispose()
		{
			foreach (var sub in _loadSubs)
			{
				if (sub != null) sub.Dispose();
			}
		}
	}
}
