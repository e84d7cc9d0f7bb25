/*
 * Shows a ranking screen that switches between a ranked list and a reward list for one ranking
 * period at a time. Initialize stores the category and period count, then Updatedata fills the
 * self row and scroll list from a RankingResultVO. The button handlers change the period index,
 * category or mode and call UpdateRewardOrRanking, which reloads data through the ranking proxy
 * and redraws whichever group is active. UI references are found by child name on first use and
 * cached. The face icon load is held as disposable subscriptions that are released on reload and
 * on Dispose, and RankingScrollView feeds the rows to a fixed-size table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using System.Linq;
using Jalriren.UI;

namespace Scenes.Shared {
	public class RankingScreen : ScreenBase {
		[SerializeField]
		GameObject _rewardListItemPrefab;
		[SerializeField]
		GameObject _rankingFilterWindowPrefab;
		
		/// <summary>
		/// Backing fields for the lazily found UI objects; each stays null until its matching
		/// property is first read.
		/// </summary>
		protected Text _title;
		protected GameObject _termGroup;
		protected GameObject _rankingGroup;
		protected GameObject _rewardGroup;
		protected GameObject _selfInfo;
		protected RawImage _unitIconRowImage;
		protected RankingScrollView _rankingScrollView;
		protected Transform _rewardListContent;
		protected Text _rewardButtonLabel;

		protected GameObject _nothingText;
		protected GameObject _rewardNothingText;

		protected Text _categoryFilterButtonText;

		protected RankingResultVO _rankingResultVO;
		protected RankingCategoryMasterVO _categoryMaster;

		/// <summary>
		/// Selects which group UpdateRewardOrRanking loads and redraws; false means the ranking
		/// list.
		/// </summary>
		protected bool _isReward;

		/// <summary>
		/// _count is the period shown, kept within 1.._countMax by the arrow handlers. _code is
		/// replaced only when UpdateRewardOrRanking receives a code other than -1.
		/// </summary>
		protected int _count;
		protected int _countMax;
		protected int _code;

		public virtual RankingVO.KIND rankingKind { get { return RankingVO.KIND.TOWER; } }

		/// <summary>
		/// Each of these properties searches the hierarchy by name on first read and caches the
		/// result; a destroyed Unity object compares equal to null, so the search runs again then.
		/// </summary>
		protected Text title {
			get {
				if (_title == null) {
					_title = transform.FindDeep("TitleBg").FindDeep("Title").GetComponent<Text>();
				}
				return _title;
			}
		}
		protected GameObject termGroup {
			get {
				if (_termGroup == null) {
					_termGroup = transform.FindDeep("TermGroup");
				}
				return _termGroup;
			}
		}
		protected GameObject rankingGroup {
			get {
				if (_rankingGroup == null) {
					_rankingGroup = transform.FindDeep("RankingGroup");
				}
				return _rankingGroup;
			}
		}
		protected GameObject rewardGroup {
			get {
				if (_rewardGroup == null) {
					_rewardGroup = transform.FindDeep("RewardGroup");
				}
				return _rewardGroup;
			}
		}
		protected GameObject selfInfo {
			get {
				if (_selfInfo == null) {
					// Searched under rankingGroup rather than the whole screen, so it depends on
					// that getter.
					_selfInfo = rankingGroup.FindDeep("SelfInfo");
				}
				return _selfInfo;
			}
		}
		protected RawImage unitIconRowImage {
			get {
				if (_unitIconRowImage == null) {
					_unitIconRowImage = selfInfo.FindDeep("UnitIcon").GetComponent<RawImage>();
				}
				return _unitIconRowImage;
			}
		}
		protected RankingScrollView rankingScrollView {
			get {
				if (_rankingScrollView == null) {
					_rankingScrollView = rankingGroup.FindDeep("RankingScrollView").GetComponent<RankingScrollView>();
				}
				return _rankingScrollView;
			}
		}
		protected Transform rewardListContent {
			get {
				if (_rewardListContent == null) {
					_rewardListContent = rewardGroup.FindDeep("RewardScrollView").FindDeep("Content").transform;
				}
				return _rewardListContent;
			}
		}
		protected Text rewardButtonLabel{
			get{
				if(_rewardButtonLabel == null){
					_rewardButtonLabel = transform.FindDeep("RewardButton").FindDeep("Text").GetComponent<Text>();
				}
				return _rewardButtonLabel;
			}
		}
		protected GameObject nothingText {
			get {
				if (_nothingText == null) {
					_nothingText = transform.FindDeep("NothingText");
				}
				return _nothingText;
			}
		}
		protected GameObject rewardNothingText {
			get {
				if (_rewardNothingText == null) {
					_rewardNothingText = transform.FindDeep("RewardNothingText");
				}
				return _rewardNothingText;
			}
		}
		protected Text categoryFilterButtonText {
			get {
				if (_categoryFilterButtonText == null) {
					_categoryFilterButtonText = transform.FindDeep("CategoryFilterButton").FindDeep("Text", false).GetComponent<Text>();
				}
				return _categoryFilterButtonText;
			}
		}

		/// <summary>
		/// Write-only: assigning updates the filter button label and the stored category together,
		/// so the label cannot drift from the category; a null value fails on categoryLabel before
		/// the field is set.
		/// </summary>
		protected RankingCategoryMasterVO categoryMaster {
			set {
				categoryFilterButtonText.text = "RANK" + value.categoryLabel;
				_categoryMaster = value;
			}
		}

		
		/// <summary>
		/// Starts in ranking mode with the period index and its maximum both taken from the
		/// response count, so the highest period is shown and the Right arrow is hidden.
		/// </summary>
		public virtual void Initialize(RankingResultVO rankingResultVO, int code, RankingCategoryMasterVO categoryMaster) {
			this.categoryMaster = categoryMaster;

			_isReward = false;

			_countMax = _count = rankingResultVO.count;

			Updatedata(rankingResultVO, code);
		}
		/// <summary>
		/// Replaces the data and code, then redraws the ranking group and period label; the reward
		/// group is not redrawn here.
		/// </summary>
		public void Updatedata(RankingResultVO rankingResultVO, int code) {
			_rankingResultVO = rankingResultVO;

			_code = code;
			
			UpdateRankingGroup();
			UpdateTerm();
		}

		/// <summary>
		/// Skipped while the reward group is shown, since the ranking widgets are inactive then.
		/// </summary>
		void UpdateRankingGroup() {
			if (!rankingGroup.activeSelf) {
				return;
			}
			
			UpdateSelfInfo();
			UpdateScrollView();
		}
		/// <summary>
		/// Wraps each ranking entry in a list item and flags the player's own row by matching
		/// ranker_id against self_ranking; with no self entry no row is flagged.
		/// </summary>
		void UpdateScrollView() {
			List<RankingListItemVO> vos = new List<RankingListItemVO>();
			foreach (RankingVO rankingVO in _rankingResultVO.rankings) {
				var vo = new RankingListItemVO();
				vo.rankingVO = rankingVO;
				vo.is_own = _rankingResultVO.self_ranking != null && rankingVO.ranker_id == _rankingResultVO.self_ranking.ranker_id;
				vos.Add(vo);
			}
			rankingScrollView.Init(vos);
		}
		/// <summary>
		/// With a self entry, shows its row and fills rank, name, ranker rank, power, score,
		/// category caption and face icon; otherwise shows nothingText in its place.
		/// </summary>
		void UpdateSelfInfo() {
			if(_rankingResultVO.self_ranking != null){
				nothingText.SetActive(false);
				selfInfo.SetActive(true);

				var rankingVO = this._rankingResultVO.self_ranking;
				
				selfInfo.FindDeep ("Rank", false).FindDeep ("Text", false).GetComponent<Text> ().text = rankingVO.rank_text;
				selfInfo.FindDeep("Name", false).FindDeep("Text", false).GetComponent<Text>().text = rankingVO.ranker_name;
				selfInfo.FindDeep("RankerRank", false).FindDeep("Text", false).GetComponent<Text>().text = rankingVO.ranker_rank_text;
				selfInfo.FindDeep("RankerPower", false).FindDeep("Text", false).GetComponent<Text>().text = rankingVO.ranker_power_text;
				selfInfo.FindDeep("Score", false).FindDeep("Text", false).GetComponent<Text>().text = rankingVO.score;

				selfInfo.FindDeep("CategoryText", false).GetComponent<Text>().text = "対象RANK\n" + _categoryMaster.categoryLabel + "中";

				this.SetUnitFaceIcon(rankingVO.ranker_appearance_code);
			}else{
				nothingText.SetActive(true);
				selfInfo.SetActive(false);
			}
		}
		/// <summary>
		/// Rebuilds the reward list: old items are destroyed, the empty notice shows only for zero
		/// rewards, and one item per reward is created along with its index.
		/// </summary>
		void UpdateRewardGroup() {
			if (!rewardGroup.activeSelf) {
				return;
			}
			
			ClearRewardList();
			
			rewardNothingText.SetActive(_rankingResultVO.rewards.Count == 0);
			
			for (int i = 0; i < _rankingResultVO.rewards.Count; i++) {
				var rankingRewardMasterVO = _rankingResultVO.rewards[i];
				var item = GameObject.Instantiate(_rewardListItemPrefab, rewardListContent, false).GetComponent<RankingRewardListItem>();
				item.Initialize(rankingRewardMasterVO, i);
			}
		}

		/// <summary>
		/// Opens the filter window modally; when a category is picked it replaces the current one
		/// and the current mode reloads with the same period and code.
		/// </summary>
		public void OnclickRankingFilterWindow() {
			var window = Instantiate(_rankingFilterWindowPrefab).GetComponent<RankingFilterWindow>();
			window.Initialize(_categoryMaster, new Action<RankingCategoryMasterVO>((selectedCategory) => {
				categoryMaster = selectedCategory;
				UpdateRewardOrRanking(-1, null);
			}));
			
			WindowManager.OpenWithModal(window, true);
		}

		/// <summary>
		/// Moves to the next period, wrapping past _countMax to 1: with _countMax 5, count 5
		/// becomes 1. After the load, the category is recomputed from its kind, the player's rank,
		/// kind_code and whether the new response's category is in OLD_CODES, then the period label
		/// is redrawn.
		/// </summary>
		public void OnClickRightButton(){
			this._count += 1;
			if (this._count > this._countMax) {
				this._count = 1;
			}
			UpdateRewardOrRanking(-1, () => {
				categoryMaster = RankingCategoryMasterVO.GetCategoryMaster(_categoryMaster.kind, App.core.playerVO.rank, _categoryMaster.kind_code, RankingCategoryMasterVO.OLD_CODES.Contains(_rankingResultVO.category));
                UpdateTerm();
            });
		}
        /// <summary>
        /// Moves to the previous period, wrapping below 1 to _countMax: with _countMax 5, count 1
        /// becomes 5. The callback matches OnClickRightButton.
        /// </summary>
        public void OnClickLeftButton(){
			_count -= 1;
			if (this._count <= 0) {
				this._count = this._countMax;
			}
			UpdateRewardOrRanking(-1, () => {
				categoryMaster = RankingCategoryMasterVO.GetCategoryMaster(_categoryMaster.kind, App.core.playerVO.rank, _categoryMaster.kind_code, RankingCategoryMasterVO.OLD_CODES.Contains(_rankingResultVO.category));
				UpdateTerm();
            });
		}
		/// <summary>
		/// Flips the mode and reloads; the groups are switched inside the callback, before the
		/// redraw, so the redraw's activeSelf check sees the newly shown group.
		/// </summary>
		public void OnClickToggleButton() {

			_isReward = !_isReward;

            UpdateRewardOrRanking(-1, () => {
                rankingGroup.SetActive(!_isReward);
                rewardGroup.SetActive(_isReward);
            });
		}

		/// <summary>
		/// Reloads the current period for the current mode. In reward mode the ranking and then its
		/// rewards are fetched in sequence, and both are applied only when the second arrives. A
		/// count of 0 adopts the response's count as both current and maximum. The callback runs
		/// before the redraw.
		/// </summary>
		protected void UpdateRewardOrRanking(int code = -1, Action callback = null) {
			if(code != -1){
				_code = code;
			}

			if (_isReward) {
                rewardButtonLabel.text = "ランキング";
				title.text = "報酬";
				App.proxy.rankingProxy.LoadRanking(_categoryMaster, _code, _count, (RankingResultVO vo) => {
					App.proxy.rankingProxy.LoadRankingRewards(_categoryMaster, _code, (List<RankingRewardMasterVO> vos) => {
						_rankingResultVO = vo;
						_rankingResultVO.rewards = vos;

						if(_count == 0)
						{
                                    _countMax = _count = _rankingResultVO.count;
						}

						if(callback != null)
						{
							callback();
                        }
						UpdateRewardGroup();
					});
				});
			}else {
                rewardButtonLabel.text = "ランキング報酬";
				title.text = "ランキング";
				App.proxy.rankingProxy.LoadRanking(_categoryMaster, _code, _count, (RankingResultVO vo) => {
					_rankingResultVO = vo;
					if(_count == 0)
					{
						_countMax = _count = _rankingResultVO.count;
					}
					if(callback != null)
					{
						callback();
                    }
					UpdateRankingGroup();
				});
			}
		}
		/// <summary>
		/// Builds the period label from the response dates and _count, showing each arrow only
		/// where a neighbour exists: with _countMax 5, count 1 hides Left, count 5 hides Right,
		/// count 3 shows both. The end year is written only when it differs from the start year.
		/// </summary>
		protected void UpdateTerm() {
            var begin = this._rankingResultVO.beginning_at;
            var end = this._rankingResultVO.end_at;
            var s = " (" + begin.Year + "年" + begin.Month + "月" + begin.Day + "日〜";
            if (begin.Year != end.Year)
            {
                s = s + end.Year.ToString() + "年";
            }
            s = s + end.Month + "月" + end.Day + "日)";
			termGroup.FindDeep ("Text").GetComponent<Text> ().text = "第" + _count + "回目" + s;
			termGroup.FindDeep ("Left").SetActive(_count > 1);
			termGroup.FindDeep ("Right").SetActive(_count < _countMax);
		}

        //サーバーから送られてきた[int appearance_code]に合致する画像パスを参照し、顔アイコン画像を生成
        public void SetUnitFaceIcon(int appearance_code) {
            // Cancels any earlier icon load first so a slower earlier result cannot replace this
            // one; the image stays hidden until both the face and mask textures have arrived.
            if(unitIconRowImage != null) {
                DisposeLoadSubscription();
                
                string name = UnitVO.GetImageNameFromAppearanceCode(appearance_code);
                string face_icon_image_path = AssetBundlePaths.face_icon_path + name;
                string face_icon_mask_path = AssetBundlePaths.face_icon_mask_path + name;

                List<string> assetPathes = new List<string> {
                    face_icon_image_path,
                    face_icon_mask_path
                };
                
                unitIconRowImage.enabled = false;
                _loadSubs = SceneLoader.Instance.LoadAssetBundlesAsync(
                    assetPathes,
                    (Dictionary<string, UnityEngine.Object> assets) => {
                        // Rechecked because the screen may be gone when the load completes; the
                        // face becomes the texture and the mask goes into a new material's
                        // _MaskTex.
                        if(unitIconRowImage != null) {
                            unitIconRowImage.texture = assets[face_icon_image_path] as Texture2D;
                            
                            string path = @"UI/GradiateMask";
                            var shader = Shader.Find(path);
                            var material = new Material(shader);
                            material.SetTexture("_MaskTex", assets[face_icon_mask_path] as Texture2D);
                            unitIconRowImage.material = material;

                            unitIconRowImage.enabled = true;
                        }
                        DisposeLoadSubscription();
                    }
                );
            }
        }
        
        /// <summary>
        /// Subscriptions of the pending icon load; null when none is pending.
        /// </summary>
        private List<IDisposable> _loadSubs;
        /// <summary>
        /// Disposes each subscription and drops the list, so a second call does nothing.
        /// </summary>
        private void DisposeLoadSubscription(){
            if(_loadSubs != null){
                foreach (var sub in _loadSubs) {
                    sub?.Dispose();
                }
                _loadSubs.Clear();
                _loadSubs = null;
            }
        }
        
		/// <summary>
		/// Destroys the old items, then resets the content's y position and stops the scroll
		/// velocity so the new list starts at the top without drifting.
		/// </summary>
		private void ClearRewardList() {
			foreach (Transform transform in rewardListContent) {
				Destroy(transform.gameObject);
			}

			rewardListContent.localPosition = new Vector3(
				rewardListContent.localPosition.x,
				0,
				rewardListContent.localPosition.z
			);

			rewardGroup.FindDeep("RewardScrollView").GetComponent<ScrollRect>().velocity = Vector2.zero;
		}
		
		/// <summary>
		/// Releases a pending icon load before the base cleanup.
		/// </summary>
		protected override void Dispose(){
			DisposeLoadSubscription();
			base.Dispose();
		}

	}

	/// <summary>
	/// Supplies one fixed width and height for every cell; Init replaces the data and redraws,
	/// passing fixPos through to UpdateContents.
	/// </summary>
	public class RankingScrollView : TableViewController<RankingListItemVO> {
		[SerializeField]
		float _cellWidthAtIndex = 880;
		[SerializeField]
		float _cellHeightAtIndex = 40;

		public void Init(List<RankingListItemVO> vos, bool fixPos = true) {
			tableData = vos;
			UpdateContents(fixPos);
		}

		protected override float CellWidthAtIndex(int index){
			return this._cellWidthAtIndex;
		}
		protected override float CellHeightAtIndex(int index){
			return this._cellHeightAtIndex;
		}
	}
}
