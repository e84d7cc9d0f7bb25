/*
 * Plays a one-shot reveal cut-in for a single unit. Initialize stores the unit, starts an async
 * load of its face-scene asset, fills the name and serif texts, and then SetTweens builds and
 * starts the whole animation. The animation is one GoTweenChain: the label slides in, then a flow
 * of serif, name, face and rarity-star tweens runs, then a one-second hold, then a fade of the
 * root CanvasGroup. The order and offsets inside the flow depend on whether the unit is rare or a
 * stopper. _isTweening stays true while the chain runs, and Move waits for it to drop before
 * calling Dispose.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.Sound;
using System.Collections;

namespace Scenes.Gacha
{
    public class GachaCutIn : MonoBehaviour
    {
        /// <summary>
        /// Rarity strictly above this counts as rare: with 2, rarity 3 takes the rare layout and
        /// rarity 2 the normal one.
        /// </summary>
        public const int RARITY_BORDER = 2;
        /// <summary>
        /// Instantiated once per rarity point under rarityStarsGO by RarityStarTween; it needs a
        /// CanvasGroup and a RectTransform.
        /// </summary>
        [SerializeField]
        private GameObject _starPrefab;
        /// <summary>
        /// Played as each star finishes appearing.
        /// </summary>
        [SerializeField]
        private SEContainer _gacha_star1;

        private GoTweenFlow _labelTween;           // タグ
        private GoTweenFlow _nameTween;            // 名前
        private GoTweenFlow _serifTween;           // セリフ
        private GoTweenFlow _faceTween;            // 顔
        private GoTweenChain _bgLightTween;        // 背景ライト

        private GoTween _fadeOutTween;

        private GoTweenConfig _fadeInTweenConfig;
        private GoTweenConfig _fadeOutTweenConfig;
        private GoTweenConfig _labelTweenConfig;
        private GoTweenConfig _nameTweenConfig;
        private GoTweenConfig _serifTweenConfig;
        private GoTweenConfig _faceSceneTweenConfig;

        /// <summary>
        /// Parent of every other tween; destroying it in the completion handler or in Dispose stops
        /// the whole cut-in.
        /// </summary>
        private GoTweenChain _currentTweenChain;

        private UnitVO _unitVO;
        /// <summary>
        /// Stopper mode uses the rare slide direction, a smaller face offset and a half-transparent
        /// black copy of the face scene under the shadow object.
        /// </summary>
        private bool _isStopper;

        #region GetGameObject

        /// <summary>
        /// Children are found by name on first access and cached; serif, name and star containers
        /// are searched under Label, so labelGO resolves first.
        /// </summary>
        private GameObject _labelGO;
        private GameObject labelGO
        {
            get
            {
                if (_labelGO == null)
                {
                    _labelGO = this.FindDeep("Label");
                }
                return _labelGO;
            }
        }

        private GameObject _faceSceneGO;
        private GameObject faceSceneGO
        {
            get
            {
                if (_faceSceneGO == null)
                {
                    _faceSceneGO = this.FindDeep("FaceScene");
                }
                return _faceSceneGO;
            }
        }

        private GameObject _faceSceneShadowGO;
        private GameObject faceSceneShadowGO
        {
            get
            {
                // May not exist in the hierarchy; Initialize and the alpha setup in SetTweens test
                // it for null.
                if (_faceSceneShadowGO == null)
                {
                    _faceSceneShadowGO = this.FindDeep("FaceSceneShadow");
                }
                return _faceSceneShadowGO;
            }
        }

        private GameObject _serifGO;
        private GameObject serifGO
        {
            get
            {
                if (_serifGO == null)
                {
                    _serifGO = labelGO.FindDeep("Serif");
                }
                return _serifGO;
            }
        }

        private GameObject _nameGO;
        private GameObject nameGO
        {
            get
            {
                if (_nameGO == null)
                {
                    _nameGO = labelGO.FindDeep("Name");
                }
                return _nameGO;
            }
        }

        private GameObject _rarityStarsGO;
        private GameObject rarityStarsGO
        {
            get
            {
                if (_rarityStarsGO == null)
                {
                    _rarityStarsGO = labelGO.FindDeep("RarityStars");
                }
                return _rarityStarsGO;
            }
        }
        #endregion

        /// <summary>
        /// With no unit set this reports not rare instead of throwing.
        /// </summary>
        private bool isRare { get { return _unitVO != null && _unitVO.rarity > RARITY_BORDER; } }

        public void Initialize(UnitVO vo, bool isStopper = false)
        {
            _unitVO = vo;
            _isStopper = isStopper;
            // The callback can run after SetTweens has already started playing; the text and tween
            // setup below does not wait for it.
            SceneLoader.Instance.LoadAssetBundleAsync(vo.face_scene_image_path, (asset) =>
            {
                Instantiate(asset, faceSceneGO.transform, false);
                if (_isStopper && faceSceneShadowGO != null)
                {
                    // A second copy goes under the shadow object, and each direct child Image is
                    // tinted black at alpha 0.5 to make a silhouette; deeper descendants keep
                    // their colours.
                    var obj = Instantiate(asset, faceSceneShadowGO.transform, false) as GameObject;
                    foreach (Transform t in obj.transform)
                    {
                        var img = t.GetComponent<Image>();
                        if (img != null)
                        {
                            img.color = new Color(0, 0, 0, 0.5f);
                        }
                    }
                }
            });
            labelGO.SetActive(true);

            nameGO.GetComponent<Text>().text = vo.name;
            serifGO.GetComponent<Text>().text = vo.shikihime_master.description;

            // Runs last because it reads the components of the objects filled in above and starts
            // playing at once.
            SetTweens();
        }

        #region Tween

        private void SetTweens()
        {
            // These alpha configs are shared by several tweens; the targets are absolute, so each
            // tween fades its CanvasGroup to exactly 1 or 0.
            _fadeInTweenConfig = new GoTweenConfig()
                .addTweenProperty(new FloatTweenProperty("alpha", 1.0f, false));

            _fadeOutTweenConfig = new GoTweenConfig()
                .addTweenProperty(new FloatTweenProperty("alpha", 0.0f, false));

            var nameCanvasGroup = nameGO.GetComponent<CanvasGroup>();
            var serifCanvasGroup = serifGO.GetComponent<CanvasGroup>();
            var faceSceneCanvasGroup = faceSceneGO.GetComponent<CanvasGroup>();
            var faceSceneShadowCanvasGroup = faceSceneShadowGO == null ? null : faceSceneShadowGO.GetComponent<CanvasGroup>();

            // Every fading part starts invisible, so only the fade-in tweens reveal it.
            nameCanvasGroup.alpha = 0f;
            serifCanvasGroup.alpha = 0f;
            faceSceneCanvasGroup.alpha = 0f;
            if (faceSceneShadowCanvasGroup != null)
                faceSceneShadowCanvasGroup.alpha = 0f;

            // Rare and stopper labels start at x -1300 and normal ones at x +1300; the relative
            // move of +1300 or -1300 below brings both to x 0.
            if (isRare || _isStopper)
            {
                // ラベルのセットアップ
                labelGO.GetRectTransform().anchoredPosition = new Vector2(-1300f, 0f);
            }
            else
            {
                labelGO.GetRectTransform().anchoredPosition = new Vector2(1300f, 0f);
            }

            if (isRare || _isStopper)
            {
                _labelTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(1300f, 0f), true));

                // These are used with setIsFrom, so name and serif start 200 units right of their
                // layout position (left for normal) and glide back into place.
                _nameTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(200f, 0f), true));

                _serifTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(200f, 0f), true));
            }
            else
            {
                _labelTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(-1300f, 0f), true));


                _nameTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(-200f, 0f), true));

                _serifTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(-200f, 0f), true));
            }

            // The face uses the same from-style offset: 50 units left for stoppers, 200 for the
            // rest.
            if (_isStopper)
            {
                _faceSceneTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(-50f, 0f), true));
            }
            else
            {
                _faceSceneTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(-200f, 0f), true));
            }

            _labelTween = new GoTweenFlow()
                .insert(0f, new GoTween(labelGO.transform, 0.4f, _labelTweenConfig));

            // Each flow runs a slide and a fade side by side over the same duration.
            _nameTween = new GoTweenFlow()
                .insert(0f, new GoTween(nameGO.transform, 0.3f, _nameTweenConfig.setIsFrom()))
                .insert(0f, new GoTween(nameCanvasGroup, 0.3f, _fadeInTweenConfig));

            _serifTween = new GoTweenFlow()
                .insert(0f, new GoTween(serifGO.transform, 0.4f, _serifTweenConfig.setIsFrom()))
                .insert(0f, new GoTween(serifCanvasGroup, 0.4f, _fadeInTweenConfig));

            _faceTween = new GoTweenFlow();
            // For a stopper, the shadow slides and fades in first and the face follows 0.2 s later
            // on the same path, so the silhouette leads the real image.
            if (_isStopper)
            {
                _faceTween.insert(0f, new GoTween(faceSceneShadowGO.transform, 0.4f, _faceSceneTweenConfig.setIsFrom()))
                .insert(0f, new GoTween(faceSceneShadowCanvasGroup, 0.4f, _fadeInTweenConfig))
                .insert(0.2f, new GoTween(faceSceneGO.transform, 0.4f, _faceSceneTweenConfig.setIsFrom()))
                .insert(0.2f, new GoTween(faceSceneCanvasGroup, 0.4f, _fadeInTweenConfig));
            }
            else
            {
                _faceTween.insert(0f, new GoTween(faceSceneGO.transform, 0.4f, _faceSceneTweenConfig.setIsFrom()))
                .insert(0f, new GoTween(faceSceneCanvasGroup, 0.4f, _fadeInTweenConfig));
            }
            // Fades the root CanvasGroup, hiding the whole cut-in as the chain's last step.
            _fadeOutTween = new GoTween(this.GetComponent<CanvasGroup>(), 0.4f, _fadeOutTweenConfig);

            CanvasGroup bgLightCanvas = null;
            // Only normal cut-ins get the background light, read from a child named Light under
            // the label. It fades in over 0.4 s, holds 0.6 s and fades out over 0.4 s, 1.4 s in
            // all.
            if (!isRare && !_isStopper)
            {
                bgLightCanvas = labelGO.FindDeep("Light").GetComponent<CanvasGroup>();
                bgLightCanvas.alpha = 0f;

                if (bgLightCanvas != null)
                {
                    _bgLightTween = new GoTweenChain()
                        .append(new GoTween(bgLightCanvas, 0.4f, _fadeInTweenConfig))
                        .appendDelay(0.6f)
                        .append(new GoTween(bgLightCanvas, 0.4f, _fadeOutTweenConfig));
                }
            }

            var faceAndNameTweenFlow = new GoTweenFlow();

            // Offsets are seconds into the flow. A stopper runs serif at 0, name at 0.3, face at
            // 0.8 and stars at 1.8. Rare uses the same order with stars at 1.4. Normal shows the
            // face before the name, spreads its stars left instead of right, and adds the light at
            // 1.8.
            if (_isStopper)
            {
                faceAndNameTweenFlow
                    .insert(0f, _serifTween)
                    .insert(0.3f, _nameTween)
                    .insert(0.8f, _faceTween)
                    .insert(1.8f, RarityStarTween(_unitVO.rarity, false));
            }
            else if (isRare)
            {
                faceAndNameTweenFlow
                    .insert(0f, _serifTween)
                    .insert(0.3f, _nameTween)
                    .insert(0.8f, _faceTween)
                    .insert(1.4f, RarityStarTween(_unitVO.rarity, false));
            }
            else
            {
                faceAndNameTweenFlow
                    .insert(0f, _serifTween)
                    .insert(0.3f, _faceTween)
                    .insert(0.8f, _nameTween)
                    .insert(1.4f, RarityStarTween(_unitVO.rarity, true))
                    .insert(1.8f, _bgLightTween);
            }

            // Chain order is the 0.4 s label slide, the whole flow, a 1 s hold, then the 0.4 s
            // fade-out.
            _currentTweenChain = new GoTweenChain()
                .append(_labelTween)
                .append(faceAndNameTweenFlow)
                .appendDelay(1f)
                .append(_fadeOutTween);

            // Clearing _isTweening here is what releases the wait in Move.
            _currentTweenChain.setOnCompleteHandler((tween) =>
            {
                _currentTweenChain.destroy();
                _isTweening = false;
            });

            _currentTweenChain.play();
            _isTweening = true;
        }

        #endregion

        // 本来はSSRの排出時だけだが、Rare以下の排出時にも流したいかもということで対応
        public GoTweenFlow RarityStarTween(int rarity, bool isLeft = true)
        {
            // Builds one star per rarity point, each in its own inner flow starting at time 0; the
            // caller chooses when the returned flow runs. Stars are created now, hidden at alpha
            // 0, even though they animate later. Rarity 0 yields an empty flow.
            GoTweenFlow flow = new GoTweenFlow();
            for (int i = 0; i < rarity; ++i)
            {
                GoTweenFlow innerFlow = new GoTweenFlow();
                var star = Instantiate(_starPrefab, rarityStarsGO.transform, false);
                var canvasGroup = star.GetComponent<CanvasGroup>();
                canvasGroup.alpha = 0f;
                // Later stars become earlier siblings and so draw behind, leaving the first star
                // on top.
                star.transform.SetAsFirstSibling();
                if (i == 0)
                {
                    // Keeps the prefab's scale as the target, then collapses the star to zero so
                    // it pops up to normal size in 0.2 s.
                    var starScale = star.GetRectTransform().localScale;
                    star.transform.localScale = new Vector3(0f, 0f, 1f);
                    var scaleTween = new GoTween(star.transform, 0.2f, new GoTweenConfig().addTweenProperty(new ScaleTweenProperty(starScale, false))).setOnCompleteHandler((t) =>
                    {
                        _gacha_star1.PlaySE();
                    });
                    innerFlow
                        .insert(0f, new GoTween(canvasGroup, 0.2f, new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 1f, false))))
                        .insert(0f, scaleTween);
                }
                else
                {
                    // The offset is width times scale times index, e.g. width 80, scale 1, i = 3
                    // gives 240, or -240 when isLeft. The move is relative, so all stars start
                    // stacked at the centre and fan out.
                    float distance = star.GetRectTransform().sizeDelta.x * star.GetRectTransform().localScale.x * i;
                    if (isLeft)
                    {
                        distance *= -1f;
                    }
                    var alphaTween = new GoTween(canvasGroup, 0.2f, new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 1f, false))).setOnCompleteHandler((t) =>
                    {
                        _gacha_star1.PlaySE();
                    });

                    // Movement starts at 0.2 s, once the first star has popped, and lasts 0.2*i s.
                    // The fade runs from 0.2*i to 0.2*i+0.2, so it ends exactly when the move
                    // ends. For example, star 3 moves 0.2–0.8 s and fades in 0.6–0.8 s, and its
                    // sound plays as it lands; with width 80 every star travels at 400 units/s.
                    innerFlow.insert(0.2f, new GoTween(star.transform, 0.2f * i, new GoTweenConfig().addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(distance, 0f), true))))

                        .insert(0.2f * i, alphaTween);
                }
                flow.insert(0f, innerFlow);
            }
            return flow;
        }

        /// <summary>
        /// Set when SetTweens starts the chain and cleared by the chain's completion handler.
        /// </summary>
        private bool _isTweening = false;
        /// <summary>
        /// Coroutine for callers to yield on: waits for the chain to finish, then tears the cut-in
        /// down.
        /// </summary>
        public IEnumerator Move()
        {
            yield return new WaitWhile(() => _isTweening);
            Dispose();
        }

        /// <summary>
        /// Can also be called directly to cut the animation short; Unity destroys the GameObject at
        /// the end of the frame.
        /// </summary>
        public void Dispose()
        {
            _currentTweenChain.destroy();
            Destroy(this.gameObject);
        }
    }
}
