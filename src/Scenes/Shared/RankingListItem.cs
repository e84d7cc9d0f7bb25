/*
 * Defines the row data for a ranking table and the table cell that renders it. UpdateContent
 * receives a RankingListItemVO and stores it. It then turns the high-rank layout off and the
 * normal layout on, and toggles the own-row marker. Finally it fills in rank, name, player rank,
 * power and score from the wrapped RankingVO. The high-rank method shows a "RankN" badge and loads
 * a face portrait, but it returns at once while its root is inactive. Portraits are loaded with
 * the same dispose-then-load pattern as ProfileFaceIcon.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine.UI;
using System;
using Jalriren.Core.AssetBundle;
using Jalriren.Core;

namespace Scenes.Shared
{
	public class RankingListItemVO
	{
		/// <summary>
		/// Only an upper bound is checked: rank 2 gives true, rank 4 gives false.
		/// </summary>
		public bool isHighRanker
		{
			get { return this.rankingVO.rank <= 3; }
		}
		public bool is_own;
		/// <summary>
		/// Starts as an empty RankingVO, so a new item never holds a null ranking.
		/// </summary>
		public RankingVO rankingVO = new RankingVO();
	}

	public class RankingListItem : TableViewCell<RankingListItemVO>
	{
		[SerializeField] GameObject _highRankPlayerInfoGO = null;
		[SerializeField] RawImage _unitFaceIconRawImage = null;
		[SerializeField] GameObject _rankGroupGO = null;
		[SerializeField] GameObject _normalPlayerInfoGO = null;
		[SerializeField] GameObject _selfGroupGO = null;
		[SerializeField] GameObject _barGO = null;
		[SerializeField] Text _playerRank = null;
		[SerializeField] Text _totalPower = null;
		[SerializeField] Text _score = null;

		// 実データ
		RankingListItemVO _rankingListItemVO;

		// バンドルロード用
		List<IDisposable> _loadSubs = null;

		/// <summary>
		/// Is null until UpdateContent has stored data. The update methods dereference it without a
		/// check, so they need UpdateContent to run first.
		/// </summary>
		RankingVO rankingVO
		{
			get
			{
				if (this._rankingListItemVO != null)
				{
					return this._rankingListItemVO.rankingVO;
				}
				return null;
			}
		}


		public override void UpdateContent(RankingListItemVO rankingListItemVO)
		{
			this._rankingListItemVO = rankingListItemVO;

			// Each layout is switched before its update method runs, because those methods test
			// activeSelf and return early while their root is off.
			this._highRankPlayerInfoGO.SetActive(false);
			this._normalPlayerInfoGO.SetActive(true);
			// The own-row marker is toggled here and again through a "SelfGroup" child in
			// UpdateNormalPlayerInfo.
			this._selfGroupGO.SetActive(rankingListItemVO.is_own);

			this.UpdateNormalPlayerInfo();
			this.UpdateCommonInfo();
		}

		void UpdateHighRankPlayerInfo()
		{
			if (!this._highRankPlayerInfoGO.activeSelf) return;

			// Turns on only the child named "Rank" plus the rank number; for example, rank 2 shows
			// "Rank2" and hides the rest. A rank with no matching child leaves all of them hidden.
			foreach (Transform tf in this._rankGroupGO.transform)
			{
				if (tf.name == "Rank" + this.rankingVO.rank)
				{
					tf.gameObject.SetActive(true);
				}
				else
				{
					tf.gameObject.SetActive(false);
				}
			}
			// The chained lookups throw if the "Name" or "Text" child is missing.
			this._highRankPlayerInfoGO.FindDeep("Name", false).FindDeep("Text", false).GetComponent<Text>().text = this.rankingVO.ranker_name;
			this.SetUnitFaceIcon(this.rankingVO.ranker_appearance_code);
		}

		void UpdateNormalPlayerInfo()
		{
			if (!this._normalPlayerInfoGO.activeSelf) return;

			this._normalPlayerInfoGO.FindDeep("Rank", false).GetComponent<Text>().text = this.rankingVO.rank_text;
			this._normalPlayerInfoGO.FindDeep("Name", false).GetComponent<Text>().text = this.rankingVO.ranker_name;
			this._normalPlayerInfoGO.FindDeep("SelfGroup", true).SetActive(this._rankingListItemVO.is_own);
		}

		void UpdateCommonInfo()
		{
			// Written for every row regardless of layout, so all three Text references must be
			// assigned in the inspector.
			_playerRank.text = this.rankingVO.ranker_rank_text;
			_totalPower.text = this.rankingVO.ranker_power_text;
			_score.text = this.rankingVO.score;
		}

		/// <summary>
		/// Uses the same two-asset portrait load as ProfileFaceIcon, targeting this cell's own
		/// RawImage.
		/// </summary>
		public void SetUnitFaceIcon(int appearance_code)
		{
			if (_unitFaceIconRawImage != null)
			{
				// Cells can be reused by the table, so the previous row's load is released before
				// a new one starts.
				DisposeLoadSubscription();

				string imageName = UnitVO.GetImageNameFromAppearanceCode(appearance_code);
				string face_icon_image_path = AssetBundlePaths.face_icon_path + imageName;
				string face_icon_mask_path = AssetBundlePaths.face_icon_mask_path + imageName;

				var assetBundlePaths = new List<string>();
				assetBundlePaths.Add(face_icon_image_path);
				assetBundlePaths.Add(face_icon_mask_path);

				// Hidden until the image and the mask have both loaded.
				_unitFaceIconRawImage.enabled = false;
				_loadSubs = SceneLoader.Instance.LoadAssetBundlesAsync(assetBundlePaths, (Dictionary<string, UnityEngine.Object> assets) =>
						{
							// Checked again because a destroyed component compares equal to null
							// when the load completes late.
							if (_unitFaceIconRawImage != null)
							{
								_unitFaceIconRawImage.texture = (Texture2D)assets[face_icon_image_path];

								string shaderName = "UI/GradiateMask";
								var shader = Shader.Find(shaderName);
								var mat = new Material(shader);
								mat.SetTexture("_MaskTex", (Texture2D)assets[face_icon_mask_path]);
								_unitFaceIconRawImage.material = mat;

								_unitFaceIconRawImage.enabled = true;
							}

							// Releases this load's subscriptions once it completes, leaving
							// _loadSubs null.
							DisposeLoadSubscription();
							return;
						});
			}
		}

		/// <summary>
		/// Disposes each non-null subscription, then clears the list and sets it to null, so
		/// repeated calls do nothing.
		/// </summary>
		void DisposeLoadSubscription()
		{
			if (_loadSubs != null)
			{
				foreach (var sub in _loadSubs)
				{
					if (sub != null)
					{
						sub.Dispose();
					}
				}

				_loadSubs.Clear();
				_loadSubs = null;
			}
		}
	}
}
