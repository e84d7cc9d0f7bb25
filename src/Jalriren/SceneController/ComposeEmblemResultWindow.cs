/*
 * Shows a modal window comparing an emblem before and after composing. Initialize takes the
 * pre-compose copy, looks up the owned emblem with the same id, and builds one item for each.
 * Closing destroys the window's GameObject.
 */
using Scenes.Shared;
using UnityEngine;
using Jalriren.Core;
using Jalriren.VO;

namespace Jalriren.SceneController
{
    public class ComposeEmblemResultWindow : WindowBase
    {
        [SerializeField]
        private CreateEmblem _beforeEmblemItem;

        [SerializeField]
        private CreateEmblem _afterEmblemItem;

        public void Initialize(EmblemVO beforeEmblem)
        {
            var afterEmblem = App.core.playerVO.emblems.Find(x => x.id == beforeEmblem.id);

            _beforeEmblemItem.CreateEmblemItem(beforeEmblem);
            _afterEmblemItem.CreateEmblemItem(afterEmblem);
        }

        /// <summary>
        /// ボタン「閉じる」押下時の処理
        /// </summary>
        public void OnClickCloseButton()
        {
            Close();
        }

	    protected override void Dispose()
	    {
            base.Dispose();

			// 閉じる際にGameObjectを破棄する
            Destroy(gameObject);
	    }
    }
}
