/*
 * One material slot on the compose screen. Initialize hides the placeholder and any existing icon,
 * then shows the placeholder for a null emblem, or creates the icon once and fills it for a real
 * emblem. CreateParticle spawns a particle under the slot only while that icon is shown.
 */
using UnityEngine;
using Jalriren.VO;

namespace Scenes.Shared
{

	public class ComposeEmblemSelectedMaterialIcon : MonoBehaviour
	{
		EmblemVO _emblemVO;

		[SerializeField]
		private CreateEmblem _createEmblem;

		EmblemIcon _emblemIcon;

		/// <summary>
		/// 素材未選択時のアイコン
		/// </summary>
		[SerializeField]
		GameObject _install;

		[SerializeField]
		private GameObject _particlePrefab;

		/// <summary>
		/// 記章合成時に表示する汎用パーティクル
		/// </summary>
		GameObject _particle;

		/// <summary>
		/// 素材アイコンの初期化
		/// </summary>
		/// <param name="emblemVO">情報</param>
		public void Initialize(EmblemVO emblemVO)
		{
			_emblemVO = emblemVO;

			_install.SetActive(false);
			if (_emblemIcon != null)
			{
				_emblemIcon.gameObject.SetActive(false);
			}

			if (emblemVO == null)
			{
				_install.SetActive(true);
			}
			else
			{
				if (_emblemIcon == null)
				{
					_emblemIcon = _createEmblem.CreateEmblemItem();
				}

				_emblemIcon.gameObject.SetActive(true);
				_emblemIcon.Initialize(_emblemVO, true);
			}
		}
		/// <summary>
		/// 記章合成時に表示するパーティクルを生成、親に子を設定する。
		/// </summary>
		/// <returns>生成したパーティクル</returns>
		public GameObject CreateParticle()
		{
			if (_emblemIcon != null && _emblemIcon.gameObject.activeSelf)
			{
				_particle = Instantiate(_particlePrefab) as GameObject;
				_particle.transform.SetParent(transform);
				_particle.GetRectTransform().anchoredPosition = Vector3.zero;
			}

			// When no particle is spawned, this returns whatever particle an earlier call stored,
			// or null if there was none.
			return _particle;
		}
	}
}
