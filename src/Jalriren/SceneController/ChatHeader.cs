/*
 * Sets a chat header's title and its single button, either to caller-supplied text and action or
 * to a player's name with a button that asks to visit that player's home. Each update clears the
 * button's old listeners first, so only the handler from the latest update runs.
 */
using UnityEngine;
using UnityEngine.UI;

using Jalriren.Core;
using Jalriren.VO;

namespace Jalriren.SceneController
{
	public class ChatHeader : MonoBehaviour
	{
		[SerializeField] Button _switchingButton;
		[SerializeField] Text _buttonText;
		[SerializeField] Text _headerText;

		PlayerVOBase _playerVOBase;

		public void UpdateContents(string headerText, string buttonText, System.Action buttonAction)
		{
			// Forgets any player from an earlier personal header, so the field is null in this
			// generic mode.
			_playerVOBase = null;
			_headerText.text = headerText;
			_buttonText.text = buttonText;
			_switchingButton.onClick.RemoveAllListeners();
			_switchingButton.onClick.AddListener(() => {
				buttonAction();
			});
		}

		public void UpdateContentsForPersonal(PlayerVOBase playerVOBase) 
		{
			_playerVOBase = playerVOBase;
			_headerText.text = _playerVOBase.name;
			_buttonText.text = "自宅訪問";

			_switchingButton.onClick.RemoveAllListeners();
			_switchingButton.onClick.AddListener(() => {
				YesNoWindow yesNoWindow = YesNoWindow.Build(
					"確認",
					_playerVOBase.name + "の自宅を訪問しますか？",
					() => {
						DummySceneController.Load(() => {
							SceneLoader.Instance.mainOverlayGO.SetActive(false);
						}, () => {
							// Second callback to the dummy scene load; it opens the stored
							// player's garden by id, while the first callback hides the main
							// overlay.
							GardenSceneController.LoadOtherGarden(_playerVOBase.id);
						});
					},
					null,
					"はい",
					"いいえ"
				);

				WindowManager.OpenWithModal(yesNoWindow, true);
			});
		}
	}
}
