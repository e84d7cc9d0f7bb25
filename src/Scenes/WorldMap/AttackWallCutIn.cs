/*
 * Initialize stores the result data, fills the wall name and damage texts, puts the face container
 * at its start position, starts loading the unit's face and then starts Play. Play moves the
 * container from start to end over SLIDE_TIME, waits SHOW_TIME, opens the result window with the
 * stored area data and damage, runs the update callback and destroys the cut-in.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;

namespace Scenes.WorldMap
{
    /// <summary>
    /// Cut-in after a wall attack: the leading unit's face slides in over the damage dealt, then the
    /// wall result opens and the map is brought up to date.
    /// </summary>
    public class AttackWallCutIn : MonoBehaviour
    {
        /// <summary>Seconds the face takes to slide in.</summary>
        private const float SLIDE_TIME = 0.3f;

        /// <summary>Seconds the cut-in stays after the slide.</summary>
        private const float SHOW_TIME = 1.2f;

        [SerializeField] private RectTransform _faceSceneParent = null;
        [SerializeField] private Text _wallNameText = null;
        [SerializeField] private Text _totalDamageText = null;
        [SerializeField] private GameObject _wallResultWindowPrefab = null;
        [SerializeField] private Vector2 _faceStartPosition = new Vector2(-700f, 0f);
        [SerializeField] private Vector2 _faceEndPosition = Vector2.zero;

        private AreaMasterVO _areaMasterVO = null;
        private AreaVO _areaVO = null;
        private int _totalDamage;
        private Action _updateCallback = null;


        //--------------------------------------------------
        // Public function

        public void Initialize(UnitVO unitVO, AreaMasterVO areaMasterVO, AreaVO areaVO, int totalDamage, Action updateCallback)
        {
            _areaMasterVO = areaMasterVO;
            _areaVO = areaVO;
            _totalDamage = totalDamage;
            _updateCallback = updateCallback;

            _wallNameText.text = areaMasterVO.wall_master.name;
            _totalDamageText.text = totalDamage.ToString();
            // Play lerps from the start position, so the container is put there before the first
            // frame.
            _faceSceneParent.anchoredPosition = _faceStartPosition;

            // No unit leaves the face empty; the cut-in still runs.
            if (unitVO != null)
            {
                // The face may arrive during or after the slide; parenting it to the moving
                // container keeps it in place either way.
                SceneLoader.Instance.LoadAssetBundleAsync(unitVO.face_scene_image_path, (asset) =>
                {
                    var face = Instantiate((GameObject)asset);
                    face.transform.SetParent(_faceSceneParent, false);
                });
            }

            StartCoroutine(Play());
        }

        private IEnumerator Play()
        {
            float time = 0f;
            while (time < SLIDE_TIME)
            {
                time += Time.deltaTime;
                // Lerp clamps its factor to 0..1, so the last frame's overshoot stays at the end
                // position; with the default positions, 0.15 seconds in gives a factor of 0.5 and
                // (-350, 0).
                _faceSceneParent.anchoredPosition = Vector2.Lerp(_faceStartPosition, _faceEndPosition, time / SLIDE_TIME);
                yield return null;
            }
            _faceSceneParent.anchoredPosition = _faceEndPosition;

            yield return new WaitForSeconds(SHOW_TIME);

            // The result window is its own instance, so it stays open after the cut-in is
            // destroyed.
            var wallResultWindow = Instantiate(_wallResultWindowPrefab).GetComponent<WallResultWindow>();
            wallResultWindow.Initialize(_areaMasterVO, _areaVO, _totalDamage);
            WindowManager.OpenWithModal(wallResultWindow);

            if (_updateCallback != null)
            {
                _updateCallback();
            }

            // Destroying the object also stops this coroutine, so it is the last step.
            Destroy(gameObject);
        }
    }
}
