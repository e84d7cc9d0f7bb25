/*
 * One banner line of chat text. Initialize builds the label and its colour from the message.
 * GetTweenInMessage returns an unplayed chain that slides the line in from the right and holds it.
 * TweenOutMessage slides the line left by its own width and then destroys its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.Proxy.Faye;
using Scenes.Shared;

namespace Jalriren.SceneController {
	public class UpperSmallChatText : MonoBehaviour {

		const float RIGHT_OFFSET_X = 800f;
		const float LEFT_OFFSET_X = 190f;

		RectTransform rectTransform { get { return this.transform as RectTransform; } }
		[SerializeField] Text messageText;

		GoTweenChain _currentChain;

		public void Initialize(MessageVO messageVO)
		{
			// Senders with a positive id get a type prefix, a type colour and their name.
			// Otherwise the raw content is shown in red.
			if (messageVO.playerVOBase.id > 0) {

				string typeName = string.Empty;
				string typeColor = string.Empty;
				Color nameColor;

				switch (messageVO.message_type) {
					case (int)MessageType.GENERAL:
						typeName = "[全] ";
						typeColor = "FFFFFF";
						break;
					case (int)MessageType.QUESTION:
						typeName = "[質] ";
						typeColor = "FFFFFF";
						break;
					case (int)MessageType.GUILD:
						typeName = "[同] ";
						typeColor = "#F7E948";
						break;
					case (int)MessageType.PERSONAL:
						typeName = "[個] ";
						typeColor = "#70FDB6";
						break;
				}

				// When parsing fails, including the empty colour left for unmatched types, the
				// text falls back to white.
				if (ColorUtility.TryParseHtmlString(typeColor, out nameColor))
				{
					messageText.color = nameColor;
				}
				else
				{
					messageText.color = Color.white;
				}

				// A stamp message shows a stamp-sent notice instead of its content.
				if (messageVO.stamp_name != null) {
					messageText.text = typeName + messageVO.playerVOBase.name + "がスタンプを送信";
				} else {
					messageText.text = typeName + messageVO.playerVOBase.name + "： " + messageVO.content;
				}
			} else {
				messageText.color = Color.red;
				messageText.text = messageVO.content;
			}
		}

		public GoTweenChain GetTweenInMessage()
		{
			// Starts at x 800, slides to x 190 over 1s linearly, then holds for 2s; the caller
			// plays the chain.
			rectTransform.anchoredPosition = new Vector2(RIGHT_OFFSET_X, 0f);
			var chain = new GoTweenChain();
			chain.append( rectTransform.anchoredPositionTo(1f, new Vector2(LEFT_OFFSET_X, 0f), GoEaseType.Linear, false) );
			chain.appendDelay(2f);
			return chain;
		}

		public void TweenOutMessage(float multi)
		{
			// Any earlier slide-out is destroyed, so a second call restarts from the current
			// position.
			if(_currentChain != null) 
			{
				_currentChain.destroy();
				_currentChain = null;
			}

			// Duration scales with width, so every line moves at the same speed: a width of 400
			// with multi 0.025 takes 10s to reach x -400.
			var x = rectTransform.sizeDelta.x;
			if (x > 0.1f)
			{
				_currentChain = new GoTweenChain();
				_currentChain.append( rectTransform.anchoredPositionTo(x * multi, new Vector2(-1f * x, 0f), GoEaseType.Linear, false) );
				_currentChain.setOnCompleteHandler((t)=>{
					t.destroy();
					GameObject.Destroy(this.gameObject);
				});
				_currentChain.play();
			}
			else
			{
				// With no measurable width there is nothing to slide, so the line is destroyed at
				// once.
				GameObject.Destroy(this.gameObject);
			}
		}
	}
}
