/*
 * Lists shikihime for voting, each with its received count. Initialize indexes the ranking records
 * by kind_code, builds the list, and hooks the filter so that each filter change rebuilds it. Each
 * rebuild filters all master entries, drops the one with code 931 and hands the rest to the scroll
 * view. Cells call GetCacaoNum and OpenVoteWindow on this window.
 */
using UnityEngine;
using System.Collections.Generic;
using Scenes.Shared;
using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.VO;
using System.Linq;

namespace Scenes.Event
{
    public class Valentine2019ShikihimeListWindow : WindowBase
    {
        [SerializeField] private Valentine2019ShikihimeScrollView _valentineShikihimeListScrollView;
        [SerializeField] private GameObject _sendCacaoWindowPrefab;
        [SerializeField] private ShikihimeFilterList _unitFilter;
        private Dictionary<int, VoteRankingVO> _rankingDic;

        public void Initialize(List<VoteRankingVO> rankingVOs)
        {
            // ToDictionary throws if two records share a kind_code; GetCacaoNum later looks these
            // keys up with a shikihime code.
            _rankingDic = rankingVOs.ToDictionary(x => x.kind_code, vo => vo);
            CreateShikihimeList();

            if (_unitFilter != null)
            {
                _unitFilter.Initialize(() => { CreateShikihimeList(); });
            }

            CreateShikihimeList();
        }

        public void CreateShikihimeList()
        {
            var list = _unitFilter.GetFilteredList(App.core.shikihimeMasters.Values.ToList());
            var removeVO = list.Find(a => a.code == 931);
            // List.Remove drops only the first match, which is the entry Find returned.
            if (removeVO != null) list.Remove(removeVO);
            _valentineShikihimeListScrollView.Init(list);
        }

        public void OpenVoteWindow(ShikihimeMasterVO shikihimeMasterVO)
        {
            var valentine2019VoteWindow = Instantiate(_sendCacaoWindowPrefab).GetComponent<Valentine2019VoteWindow>();
            valentine2019VoteWindow.Initialize(shikihimeMasterVO);
            WindowManager.OpenWithModal(valentine2019VoteWindow, true);
        }

        public int GetCacaoNum(int shikihimeCode)
        {
            // A code with no record counts as zero votes instead of throwing.
            if (!_rankingDic.ContainsKey(shikihimeCode)) return 0;
            return _rankingDic[shikihimeCode].vote;
        }

        public void OnClickCloseButton()
        {
            _unitFilter.SetBeforeStatus();
            Close();
        }

        /// <summary>
        /// The window object is destroyed after base cleanup, so each open needs a freshly
        /// instantiated window.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }

    }
}
