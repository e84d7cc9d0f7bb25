/*
 * Banner that shows incoming chat messages one at a time, sliding each in and then out, plus a
 * badge toggle. ReceiveMessage drops messages whose type has new-message display turned off in the
 * saved settings. A new message first destroys the pending slide-in chain and sends any current
 * text off almost at once. It then creates a text, plays its slide-in and hold, and on completion
 * starts the slow slide-out. Only one text and one slide-in chain are tracked at a time.
 */
using UnityEngine;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;

namespace Jalriren.SceneController {
	public class UpperSmallChatArea : MonoBehaviour {

		[SerializeField] GameObject _upperSmallChatTextPrefab;
		[SerializeField] GameObject _badge;
		UpperSmallChatText _currentText;
		GoTweenChain _currentFadeInTween;

		void Awake()
		{
			// 新着メッセージはオフで表示されないはずなので
			// コースからシーンに移動する際はオフにしている。
			SetBadge (false);
		}

		public void ReceiveMessage(MessageVO messageVO)
		{
			// 新着メッセージ通知がオフのメッセージは表示しない
			if (messageVO.message_type == 1 && ! SavableSingleton<Settings>.Instance.worldNewMessageIsDisp ||
			    messageVO.message_type == 4 && ! SavableSingleton<Settings>.Instance.questionNewMessageIsDisp ||
			    messageVO.message_type == 2 && ! SavableSingleton<Settings>.Instance.guildNewMessageIsDisp ||
			    messageVO.message_type == 3 && ! SavableSingleton<Settings>.Instance.personalNewMessageIsDisp )
			{
				return;
			}

			// Destroying the old slide-in chain first keeps its completion handler from sliding
			// out the new text.
			DisposeTween();
			if(_currentText != null)
			{
				// Slide-out time is the text width times the multiplier: a 400-wide text leaves in
				// 0.4s here, against 10s at the 0.025 used after a normal hold.
				_currentText.TweenOutMessage(0.001f);
				_currentText = null;
			}

			_currentText = CreateChatText(messageVO);
			_currentFadeInTween = _currentText.GetTweenInMessage();
			_currentFadeInTween.play();
			// The handler is attached after play; it runs once the slide-in and 2s hold finish.
			_currentFadeInTween.setOnCompleteHandler((t)=>{
				DisposeTween();
				if(_currentText != null) _currentText.TweenOutMessage(0.025f);
			});
		}

		public void SetBadge(bool setFlag)
		{
			_badge.SetActive (setFlag);
		}

		UpperSmallChatText CreateChatText(MessageVO messageVO)
		{
			var newChatText = GameObject.Instantiate (_upperSmallChatTextPrefab).GetComponent<UpperSmallChatText> ();
			newChatText.Initialize (messageVO);
			newChatText.transform.SetParent (this.transform, false);
			return newChatText;
		}

		void DisposeTween()
		{
			if(_currentFadeInTween != null) 
			{
				_currentFadeInTween.destroy();
				_currentFadeInTween = null;
			}
		}
	}
}
