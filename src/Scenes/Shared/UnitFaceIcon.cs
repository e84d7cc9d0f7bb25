/*
 * Fills one unit icon cell and keeps it in sync with a UnitVO. Awake looks up optional child parts
 * by name and caches whichever exist. Initialize stores the unit and fills each found part: the
 * face texture loaded from asset bundles, rarity stars, a status string chosen by sort type, the
 * job attribute icon, a rank frame picked by enhancement grade, HP/MP bars from tower data, the
 * favorite mark, the avatar bonus level and the tap handler. SetIconColor tints the same parts,
 * and SetSize scales the cell against a 128-unit base. A pending bundle load is held in _loadSubs
 * so it can be cancelled when a new face is requested or reset.
 */
using Jalriren.Core;
using Jalriren.VO;

using Scenes.Gacha;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    /// <summary>
    /// UnitFaaceIconGameObject用のcomponent
    /// </summary>
    public class UnitFaceIcon : MonoBehaviour
    {
        #region メンバー
        /// <summary>
        /// UnitIcon直作のRawImage
        /// </summary>
        RawImage _unitIconRawImage;

        /// <summary>
        /// Text直作のText
        /// </summary>
        Text _statusText;

        /// <summary>
        /// スターコントローラー
        /// </summary>
        RarityStars _rarityStars;

        /// <summary>
        /// Rank直作のRawImage
        /// </summary>
        RawImage _rankFrameImage;

        /// <summary>
        /// JobAttrIconコントローラー
        /// </summary>
        JobAttrIcon _jobAttrIcon;

        /// <summary>
        /// SelectFrame
        /// </summary>
        GameObject _selectFrame;

        /// <summary>
        /// StatusBar
        /// </summary>
        GameObject _statusBar;

        /// <summary>
        /// FavoriteIcon
        /// </summary>
        Image _favoriteIcon;

        /// <summary>
        /// AvatarBonusLevel
        /// </summary>
        GameObject _avatarBonusLevel;
        /// <summary>
        /// These three are assigned in Awake only together with _avatarBonusLevel, so SetIconColor
        /// checks just that field before using all of them.
        /// </summary>
        Image _avatarBonusIconImage;
        Text _avatarBonusLevelTitleText;
        Text _avatarBonusLevelValueText;

        /// <summary>
        /// UnityEngine.UI.Buttonコンポーネント
        /// </summary>
        Button _button;

        /// <summary>
        /// 識姫データベース
        /// </summary>
        private UnitVO _unitVO;

        //　サイズの基準となる
        private const float ORIGIN_SIZE = 128f;

        #endregion

        #region プロパティ

        /// <summary>
        /// Holds the unit passed to the last Initialize call and is null before the first one.
        /// UnitFaceIconHandler reads it to open the detail window.
        /// </summary>
        public UnitVO unitVO
        {
            get { return _unitVO; }
        }
        /// <summary>
        /// 表示するアバターボーナスを覚えておこう
        /// </summary>
        private bool _displayAvatarBonus = false;
        #endregion

        #region 初期化

        /// <summary>
        /// Each part is optional: a prefab without it leaves the field null, and the later uses
        /// check the field before touching it.
        /// </summary>
        void Awake()
        {
            {
                var t = this.FindDeep("UnitIcon");
                if (t != null) _unitIconRawImage = t.GetComponent<RawImage>();
            }
            {
                var t = this.FindDeep("RarityStars");
                if (t != null) _rarityStars = t.GetComponent<RarityStars>();
            }
            {
                var t = this.FindDeep("RankFrame");
                if (t != null) _rankFrameImage = t.GetComponent<RawImage>();
            }
            {
                var t = this.FindDeep("JobAttrIcon");
                if (t != null) _jobAttrIcon = t.GetComponent<JobAttrIcon>();
            }
            {
                var t = this.FindDeep("StatusText");
                if (t != null) _statusText = t.GetComponent<Text>();
            }
            {
                var t = this.FindDeep("StatusBar");
                if (t != null) _statusBar = t;
            }
            {
                var t = this.FindDeep("FavoriteIcon");
                if (t != null) _favoriteIcon = t.GetComponent<Image>();
            }
            {
                var t = this.FindDeep("AvatarBonusLevel");
                if (t != null)
                {
                    _avatarBonusLevel = t;
                    // Once AvatarBonusLevel exists, its IconImage, LevelText and LevelTitleText
                    // children must also exist, because their components are fetched without a
                    // null check.
                    _avatarBonusIconImage = _avatarBonusLevel.FindDeep("IconImage").GetComponent<Image>();
                    _avatarBonusLevelValueText = _avatarBonusLevel.FindDeep("LevelText").GetComponent<Text>();
                    _avatarBonusLevelTitleText = _avatarBonusLevel.FindDeep("LevelTitleText").GetComponent<Text>();
                }
            }
            // This is null when the same object has no Button, and Initialize then skips the tap
            // setup.
            _button = this.GetComponent<Button>();
        }
        #endregion

        #region publicメソッド

        /// <summary>
        /// 生成メソッド
        /// </summary>
        /// <param name="unitVO"></param>
        /// <param name="sortType"></param>
        /// <param name="onClick"></param>
        /// <param name="towerUnitVO"></param>
        /// <param name="huntingUnitVO"></param>
        public void Initialize(UnitVO unitVO,
                SortType sortType = SortType.Level,
                Action<UnitVO> onClick = null,
                TowerUnitVO towerUnitVO = null,
                HuntingUnitVO huntingUnitVO = null,
                bool displayAvatarBonus = false,
                bool displayFavoriteIcon = true)
        {
            // The unit is stored first because the stars, status text, job icon and tap closure
            // all read _unitVO rather than the parameter.
            _unitVO = unitVO;

            _displayAvatarBonus = displayAvatarBonus;

            // 顔アイコンのセット
            SetUnitFaceIcon(unitVO);
            // 星の数のセット
            if (_rarityStars != null) _rarityStars.InstantiateRarityStars(_unitVO.rarity);
            // ステータステキストのセット
            if (_statusText != null) SetStatusText(sortType);
            // 属性アイコンのセット
            if (_jobAttrIcon != null) _jobAttrIcon.SetData(_unitVO);

            // 枠画像のセット
            if (_rankFrameImage != null)
            {
                Texture2D texture = null;

                // Grades 0 to 5 map to white, bronze, silver, gold, purple and rainbow frames. An
                // enhancement_level missing from the dictionary falls back to white, while a grade
                // outside 0 to 5 leaves texture null.
                if (App.core.enhancemetnGradeMasterDic.Keys.Contains(unitVO.enhancement_level))
                {
                    switch (App.core.enhancemetnGradeMasterDic[unitVO.enhancement_level].grade)
                    {
                        case 0:
                            texture = SceneLoader.Instance.uiAssets.rankWhite;
                            break;
                        case 1:
                            texture = SceneLoader.Instance.uiAssets.rankBronze;
                            break;
                        case 2:
                            texture = SceneLoader.Instance.uiAssets.rankSilber;
                            break;
                        case 3:
                            texture = SceneLoader.Instance.uiAssets.rankGold;
                            break;
                        case 4:
                            texture = SceneLoader.Instance.uiAssets.rankPurple;
                            break;
                        case 5:
                            texture = SceneLoader.Instance.uiAssets.rankRaibow;
                            break;
                    }
                }
                else
                {
                    texture = SceneLoader.Instance.uiAssets.rankWhite;
                }
                _rankFrameImage.texture = texture;
            }
            // HpMp表示バーのセット（試練のときだけ使っているので、GOがなけれがなければ弾く）
            if (_statusBar != null && towerUnitVO != null)
            {
                // The bar is only ever switched on here. Each bar scales on x by current over max;
                // for example, hp 300 of max_hp 1200 gives 0.25. The new Vector3 sets z to 0.
                _statusBar.SetActive(true);
                var hpBar = _statusBar.FindDeep("Hp").transform;
                var mpBar = _statusBar.FindDeep("Mp").transform;
                hpBar.localScale = new Vector3(((float) towerUnitVO.hp / (float) unitVO.max_hp), hpBar.localScale.y);
                mpBar.localScale = new Vector3(((float) towerUnitVO.mp / (float) unitVO.max_mp), mpBar.localScale.y);
            }
            // お気に入り表示のセット
            if (displayFavoriteIcon && _favoriteIcon != null) _favoriteIcon.gameObject.SetActive(unitVO.favorited);
            // アバタボーナスの表示
            if (_displayAvatarBonus && _avatarBonusLevel != null)
            {
                // The badge shows only for a positive drop_bonus_level and is hidden for zero or
                // below. With displayAvatarBonus false, the badge keeps whatever active state it
                // already had.
                if (_unitVO.drop_bonus_level > 0)
                {
                    _avatarBonusLevel.SetActive(true);
                    GameObject avatarBonusValue = _avatarBonusLevel.FindDeep("LevelText");
                    avatarBonusValue.GetComponent<Text>().text = _unitVO.drop_bonus_level.ToString();
                }
                else
                {
                    _avatarBonusLevel.SetActive(false);
                }
            }
            // Tapの設定
            if (_button != null && onClick != null)
            {
                // Old listeners are cleared so a reused icon fires only one handler. The closure
                // reads _unitVO at click time, which means the unit from the latest Initialize.
                _button.onClick.RemoveAllListeners();
                _button.onClick.AddListener(() => { onClick(_unitVO); });
            }
        }

        /// <summary>
        /// アイコンフレームの色を変更
        /// </summary>
        /// <param name="color">Color.</param>
        public void SetIconColor(Color color)
        {
            // レアリティ
            if (_rarityStars != null) SetChildIconColor(_rarityStars.transform, color);
            // 役職
            if (_jobAttrIcon != null) SetChildIconColor(_jobAttrIcon.transform, color);
            // 顔アイコン
            if (_unitIconRawImage != null) _unitIconRawImage.color = color;
            // frame
            if (_rankFrameImage != null) _rankFrameImage.color = color;

            // AvatarBonusLevelImageば
            if (_avatarBonusLevel != null)
            {
                // These three must be present whenever _avatarBonusLevel is, which Awake ensures
                // by assigning them together.
                _avatarBonusIconImage.color = color;
                _avatarBonusLevelValueText.color = color;
                _avatarBonusLevelTitleText.color = color;
            }
            // お気に入りｱｲｺﾝ
            if (_favoriteIcon != null) _favoriteIcon.color = color;
            // HPﾊﾞｰ
            if (_statusBar != null)
            {
                // The StatusBar root itself needs an Image, and its direct children are tinted as
                // well.
                _statusBar.GetComponent<Image>().color = color;
                SetChildIconColor(_statusBar.transform, color);
            }
        }
        #endregion

        #region privateメソッド

        /// <summary>
        /// Tints only direct children, not deeper descendants. Every child must carry a
        /// MaskableGraphic such as an Image, RawImage or Text, because the result is used without a
        /// null check.
        /// </summary>
        private void SetChildIconColor(Transform target, Color color)
        {
            foreach (Transform child in target)
            {
                var c = child.GetComponent<MaskableGraphic>();
                c.color = color;
            }
        }

        /// <summary>
        /// 顔アイコンセット
        /// </summary>
        /// <param name="unitVO"></param>
        public void SetUnitFaceIcon(UnitVO unitVO)
        {
            // Cancels any pending load before starting a new one, so an earlier, slower load
            // cannot overwrite the new face.
            DisposeLoadSubscription();
            SetUnitFaceIcon(unitVO.face_icon_image_path, unitVO.face_icon_mask_path);
        }

        /// <summary>
        /// Works the same way for avatar master data, taking the face image and mask paths from the
        /// AvatarMasterVO.
        /// </summary>
        public void SetUnitFaceIcon(AvatarMasterVO avatarMasterVO)
        {
            DisposeLoadSubscription();
            SetUnitFaceIcon(avatarMasterVO.face_icon_image_path, avatarMasterVO.face_icon_mask_path);
        }

        public void SetUnitFaceIcon(string faceIconPath, string maskPath)
        {
            // The image is disabled while loading, so the old texture is not shown. It is enabled
            // again only inside the load callback.
            if (_unitIconRawImage != null)
            {
                _unitIconRawImage.enabled = false;
                var loadAssetBundlesList = new List<string>();
                loadAssetBundlesList.Add(faceIconPath);
                loadAssetBundlesList.Add(maskPath);
                // The callback receives the loaded assets keyed by the requested paths. The face
                // path is used as the texture and the mask path as the mask, both cast to
                // Texture2D.
                _loadSubs = SceneLoader.Instance.LoadAssetBundlesAsync(loadAssetBundlesList, (assets) =>
                {
                    if (_unitIconRawImage != null)
                    {
                        _unitIconRawImage.texture = (Texture2D)assets[faceIconPath];

                        // Each load creates a new Material on the "UI/GradiateMask" shader and
                        // sets the mask texture as its _MaskTex.
                        var pass = "UI/GradiateMask";
                        var shader = Shader.Find(pass);
                        var material = new Material(shader);
                        material.SetTexture("_MaskTex", (Texture2D)assets[maskPath]);

                        _unitIconRawImage.material = material;

                        // After a finished load the subscriptions are released, so a later Set or
                        // Reset has nothing left to cancel.
                        DisposeLoadSubscription();
                        _unitIconRawImage.enabled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Cancelling first stops a pending load from replacing the texture afterwards. Clearing
        /// the material removes the mask shader. This method needs the UnitIcon part to exist.
        /// </summary>
        public void ResetUnitFaceIcon(Texture texture = null)
        {
            DisposeLoadSubscription();
            _unitIconRawImage.texture = texture;
            _unitIconRawImage.material = null;
        }

        /// <summary>
        /// For example, size 64 sets the preferred width and height to 64 and the scale to 64/128 =
        /// 0.5.
        /// </summary>
        public void SetSize(float size)
        {
            var layout = transform.GetComponent<LayoutElement>();
            if (layout != null)
            {
                layout.preferredHeight = layout.preferredWidth = size;
            }

            (transform as RectTransform).localScale = new Vector2(size / ORIGIN_SIZE, size / ORIGIN_SIZE);
        }
        #endregion
        #region サブスクリプション
        /// <summary>
        /// サブスクリプションリスト
        /// </summary>
        private List<IDisposable> _loadSubs;

        /// <summary>
        /// サブスクリプションの開放
        /// </summary>
        private void DisposeLoadSubscription()
        {
            // Each subscription is disposed and the list is then set to null, so a second call
            // does nothing.
            if (_loadSubs != null)
            {
                foreach (var loadSub in _loadSubs)
                {
                    if (loadSub != null)
                    {
                        loadSub.Dispose();
                    }
                }
                _loadSubs.Clear();
                _loadSubs = null;
            }
        }
        #endregion

        #region ステータス表示
        /// <summary>
        /// ステータス表示をセットする.
        /// </summary>
        void SetStatusText(SortType sortType)
        {
            // Rank shows grade + 1, so grade 0 reads "1". Shikihime counts the first owned item
            // whose kind_code matches, uses 0 when there is none, and adds "枚". CivLevel and any
            // unlisted type leave the text empty.
            switch (sortType)
            {
                case SortType.Level:
                    _statusText.text = "Lv" + _unitVO.job_level;
                    break;
                case SortType.Power:
                    _statusText.text = _unitVO.power.ToString();
                    break;
                case SortType.Shikihime:
                    var shikihimeHave = App.core.items.FirstOrDefault(vo => vo.master.kind_code == _unitVO.shikihime_code);
                    int shikihimeNum = 0;
                    if (shikihimeHave != null)
                    {
                        shikihimeNum = shikihimeHave.num;
                    }
                    _statusText.text = shikihimeNum + "枚";
                    break;
                case SortType.Rank:
                    // Maps enhancement_code to a level and then to a grade. Both dictionaries are
                    // indexed directly, so the code and the level must be present as keys.
                    var enhancementMaster = App.core.enhancemetnGradeMasterDic[App.core.enhancementMasterDic[_unitVO.enhancement_code].level];
                    _statusText.text = (enhancementMaster.grade + 1).ToString();
                    break;
                case SortType.Hp:
                    _statusText.text = _unitVO.max_hp.ToString();
                    break;
                case SortType.Mp:
                    _statusText.text = _unitVO.max_mp.ToString();
                    break;
                case SortType.Attack:
                    _statusText.text = _unitVO.physical_offence.ToString();
                    break;
                case SortType.MAttack:
                    _statusText.text = _unitVO.magical_offence.ToString();
                    break;
                case SortType.Defense:
                    _statusText.text = _unitVO.physical_defence.ToString();
                    break;
                case SortType.MDefense:
                    _statusText.text = _unitVO.magical_defence.ToString();
                    break;
                case SortType.Mind:
                    _statusText.text = _unitVO.total_mind.ToString();
                    break;
                case SortType.Agility:
                    _statusText.text = _unitVO.total_agility.ToString();
                    break;
                case SortType.CivLevel:
                default:
                    _statusText.text = string.Empty;
                    break;

            }
        }
        #endregion
    }
}
