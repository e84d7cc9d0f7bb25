/*
 * Filter window for the title list. Initialize copies the shared TitleFilter exclusions into a
 * local dictionary, grays out the buttons of excluded kinds, and makes each button toggle its kind
 * in that copy, so closing without deciding leaves the shared filter unchanged. Deciding writes
 * the selected status and the edited dictionary back to TitleFilter, calls the caller's callback,
 * and then closes with an animation.
 */
using UnityEngine;
using Jalriren.UI;
using Jalriren.Core;
using System;
using System.Collections.Generic;
using UniLinq;

namespace Jalriren.SceneController
{
    /// <summary>
    /// 称号リストの絞り込みウィンドウ
    /// </summary>
    public class TitleFilterWindow : WindowBase
    {
        [SerializeField]
        private ToggleListManager _getfilter;
        [SerializeField]
        private List<UnityEngine.UI.Button> _filterKindButtonList;
        private Action _callback;
        /// <summary>
        /// Working copy keyed like TitleFilter.removeTitleKinds; after deciding, the shared filter
        /// holds this same dictionary instance.
        /// </summary>
        private Dictionary<int, bool> tempRemoveKind = new Dictionary<int, bool>();

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(Action callback)
        {
            _callback = callback;
            _getfilter.Initialize(TitleFilter.Instance.titleStatus);
            // オリジナルの設定を変更しないよう、クローンを作る
            foreach (var kvp in TitleFilter.Instance.removeTitleKinds)
            {
                tempRemoveKind.Add(kvp.Key, kvp.Value);
            }

            for (int i = 0; i < _filterKindButtonList.Count; i++)
            {
                var kindButton = _filterKindButtonList[i];
                // Button index i is used as the kind key, so the list must follow TitleKinds order
                // and hold no more buttons than there are kinds.
                if (tempRemoveKind[i])
                {
                    kindButton.GetComponent<UnityEngine.UI.Image>().material = SceneLoader.Instance.materials.grayScele;
                }
                kindButton.onClick.AddListener(() =>
                    {
                        // The index is looked up from the captured button when it is clicked,
                        // rather than captured from the loop counter.
                        var index = _filterKindButtonList.IndexOf(kindButton);
                        var image = kindButton.GetComponent<UnityEngine.UI.Image>();
                        
                        if (tempRemoveKind[index])
                        {
                            // A null material removes the grayscale, marking the kind as included
                            // again.
                            image.material = null;
                            tempRemoveKind[index] = false;
                        }else
                        {
                            image.material = SceneLoader.Instance.materials.grayScele;
                            tempRemoveKind[index] = true;
                        }
                    });
            }
        }

        public void OnClickDecideButton()
        {
            // NowSelectIndex is stored directly as the TitleStatus value, so the toggles must be
            // ordered Getting, All, Notiong.
            TitleFilter.Instance.SetTitleStatus(_getfilter.NowSelectIndex);
            TitleFilter.Instance.removeTitleKinds = tempRemoveKind;
            if(_callback != null)
            {
                // The callback runs after the shared filter is updated, so it can rebuild the
                // title list with the new settings.
                _callback();
            }
            OnClickCloseButton();
        }

        public void OnClickCloseButton()
        {
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }

}
