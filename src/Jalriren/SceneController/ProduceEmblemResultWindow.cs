/*
 * Result window for a produced emblem: Initialize shows the emblem's name above a rank-up sentence
 * when rankUped is true, or a produced sentence otherwise, and sets the icon; Dispose destroys the
 * instantiated window object.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Proxy;
using Scenes.Shared;

namespace Jalriren.SceneController {
	public class ProduceEmblemResultWindow : WindowBase {
		[SerializeField]
		private Text _resultText = null;
		[SerializeField]
		private EmblemIcon _emblemIcon = null;

		public void Initialize(EmblemVO emblemVO, bool rankUped) {
			string isText = rankUped ? "のランクが上がりました。" : "を生成しました。";
			string resultMessage = emblemVO.master.name + "\n" + isText;
			_resultText.text = resultMessage;
			_emblemIcon.Initialize(emblemVO);
		}

		public void OnClickCloseButton() {
			AnimationClose();
		}

		protected override void Dispose() {
			base.Dispose();
			Destroy(this.gameObject);
		}
	}
}
