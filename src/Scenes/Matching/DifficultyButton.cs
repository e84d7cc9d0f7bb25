/*
 * Wraps one difficulty button's Button, Image and lock label. UpdatePushable sets the sealed or
 * normal look from the enemy group code, then CheckPlayable sets interactability from the player's
 * rank and reports whether a positive required rank was reached.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;

namespace Scenes.Matching
{
	public class DifficultyButton : MonoBehaviour
	{
		[SerializeField]
		private Button _button;

		[SerializeField]
		private Image _buttonImage;

		[SerializeField]
		private Text _buttonText;

		/// <summary>
		/// Forwards the inner Button's interactable, which InitDefaultDifficult reads.
		/// </summary>
		public bool interactable{
			set{ _button.interactable = value; }
			get{ return _button.interactable;}
		}

		public void UpdatePushable(int enemyGroupCode, int difficulty, Sprite sealedIconSprite){

			// Codes of 0 or less turn grey, but only exactly 0 gets the sealed sprite and a
			// disabled Button.
			_buttonImage.color = (enemyGroupCode > 0)? Color.white : new Color(0.5f,0.5f,0.5f,1.0f);

			if(enemyGroupCode == 0){
				// 設定自体が無い
				_button.enabled = false;
				_buttonImage.sprite = sealedIconSprite;
			}else{
				// 設定あり
				_button.enabled = true;
				// The sprite array is indexed by the difficulty value itself.
				_buttonImage.sprite = SceneLoader.Instance.uiAssets._raidDifficultyIconSprites[difficulty];
			}

			
		}

		public bool CheckPlayable(int required_rank){

			// A required rank of 0 or less leaves the button usable with the lock label hidden,
			// yet returns false.
			if(required_rank <= 0){
				_button.interactable = true;
				_buttonText.transform.parent.gameObject.SetActive(false);
				return false;
			}
			
			if (required_rank > App.core.playerVO.rank)
			{
				_buttonText.text = "RANK\n" + required_rank.ToString() + "で解放";
				_button.interactable = false;
				_buttonText.transform.parent.gameObject.SetActive(true);
				return false;
			}
			_button.interactable = true;
			_buttonText.transform.parent.gameObject.SetActive(false);
			return true;
		}
	}
}
