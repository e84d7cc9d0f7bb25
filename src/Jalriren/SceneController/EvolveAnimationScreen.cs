/*
 * Plays the evolution cut-scene and then opens the stat screen that compares the unit before and
 * after. Initialize loads the face scenes and starts the pattern-paper animation. When that
 * animation ends, it hands off to the star gauge. Once the stars are charged, the evolve text
 * slides in and the stars fade. OnClickScreen ends the show, either from a tap or when the text
 * coroutine finishes. It snaps the visuals to their final state, slides the face scene left and
 * opens EvolveStatusModule.
 */
using System.Collections;
using UnityEngine;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.Sound;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;
using AudioContainer=Jalriren.Sound.SEContainer;

namespace Jalriren.SceneController
{
	public class EvolveAnimationScreen : ScreenBase
	{
		/// <summary>
		/// The face scene prefabs are parented under this object, so moving it in MoveUnit also
		/// moves both scenes.
		/// </summary>
		[SerializeField]
		CutInOut _faceSceneCutinout;

		const float MOVE_UNIT_TIME = 0.5f;
		[SerializeField]
		GameObject _evolveStatusScreenPrefab;
		[SerializeField]
		GameObject _evolveKatagamiAnimationPrefab;

		EvolveKatagamiController _evolveKatagamiController;

		[SerializeField]
		Scenes.UnitMenu.StarModule _starModule;

		string _loadedVoicePath;
		public GameObject _bgIcon;

		[SerializeField]
		GameObject _evolveText;

		const float MOVE_EVOLVETEXT_TIME = 0.5f;
		const float STAR_MODULE_FADEOUT_TIME = 0.3f;
		const float FACE_SCENE_MOVE_DISTANCE = 277.6f;

		UnitVO _unitVO;
		UnitVO _afterUnitVO;

		[SerializeField]
		SuperEvolveEffect _superEvolveEffect;

		/// <summary>
		/// Set asynchronously by the asset load callback, so it can still be null when
		/// OnClickScreen runs.
		/// </summary>
		GameObject _faceScene;

		/// <summary>
		/// Loaded only when the face icon paths differ. When it is null, no swap effect is passed
		/// to the status module.
		/// </summary>
		GameObject _afterFaceScene;

		[SerializeField]
		AudioContainer _evolveSE1;

		[SerializeField]
		AudioContainer _evolveSE3;

		/// <summary>
		/// The text slides from x -1300 to x -247 on a fixed y of 237.
		/// </summary>
		Vector2 _evolveTextStartPoint = new Vector3 (-1300, 237);
		Vector2 _evolveTextEndPoint = new Vector2 (-247, 237);

		public void Initialize(UnitVO unitVO, UnitVO afterUnitVO, string loadedVoicePath)
		{
			App.sceneLoader.mainOverlayGO.SetActive(false);

			_unitVO = unitVO;
			_afterUnitVO = afterUnitVO;
			 _loadedVoicePath = loadedVoicePath;

			SceneLoader.Instance.LoadAssetBundleAsync(unitVO.face_scene_image_path, delegate(Object asset) {
				_faceScene = Instantiate((GameObject)asset);
				_faceScene.transform.SetParent(_faceSceneCutinout.transform, false);
			});

			if(unitVO.face_icon_image_path != afterUnitVO.face_icon_image_path)
			{
				// The second scene is kept hidden until the super-evolve effect swaps it in for
				// the first one.
				SceneLoader.Instance.LoadAssetBundleAsync(afterUnitVO.face_scene_image_path, delegate(Object asset) {
					_afterFaceScene = Instantiate((GameObject)asset);
					_afterFaceScene.transform.SetParent(_faceSceneCutinout.transform, false);
					_afterFaceScene.SetActive(false);
				});
			}


			var go = Instantiate(_evolveKatagamiAnimationPrefab);
			go.transform.SetParent(transform);
			go.GetRectTransform().anchoredPosition = Vector3.zero;
			_evolveKatagamiController = go.GetComponent<EvolveKatagamiController>();

			//SE設定
			_evolveSE1.PlaySE();
			// The first callback fires at the blast point of the flash particles and starts the
			// background icon spinning. The second fires when the particles stop and starts the
			// star gauge.
			_evolveKatagamiController.Init(afterUnitVO.rarity, ()=>
				{
					_bgIcon.AddComponent<RotationObject>();
				},
				()=>
				{
					//StarModuleの生成
					_starModule.gameObject.SetActive(false);
					// SetStar reactivates the star module straight after this line hides it,
					// before Initialize runs.
					SetStar();
				});
			
		}
			
		void SetStar()
		{
			_starModule.gameObject.SetActive(true);

			_starModule.Initialize(_afterUnitVO.rarity,()=>
				{
					//SE追加
					_evolveSE3.PlaySE();
					StartMoveEvolveText();
				}
			);
		}


		public void StartMoveEvolveText()
		{
			// Started by name, so StopAllCoroutines in OnClickScreen can stop it if the user taps
			// early.
			StartCoroutine("MoveEvolveText");
		}

		IEnumerator MoveEvolveText()
		{

			float time = 0;

			// The position is set before time advances, so the last frame can stop just short of
			// the end point. OnClickScreen snaps the text to the exact end. At time 0.25, t is 0.5
			// and x is -1300 + 0.5 × 1053 = -773.5.
			yield return new WaitWhile(() => 
				{
					//文字がだんだんセンターに来る動き
					_evolveText.GetRectTransform().anchoredPosition = Vector2.Lerp(_evolveTextStartPoint, _evolveTextEndPoint, time/MOVE_EVOLVETEXT_TIME);
					time += Time.deltaTime;

					return time < MOVE_EVOLVETEXT_TIME;
				});

			// Total from the start of the slide: 0.5 s slide, 0.5 s hold, then the 0.3 s star
			// fade, plus 0.6 s more before the screen ends itself.
			yield return new WaitForSeconds(MOVE_EVOLVETEXT_TIME);

			StartCoroutine(_starModule.FadeOut(STAR_MODULE_FADEOUT_TIME));

			yield return new WaitForSeconds(MOVE_EVOLVETEXT_TIME + 0.1f);
			OnClickScreen();
		}

		IEnumerator MoveUnit()
		{
			_faceSceneCutinout.StartFadeIn(MOVE_UNIT_TIME, _faceSceneCutinout.transform.localPosition + Vector3.left * FACE_SCENE_MOVE_DISTANCE);
			yield return null;
		}

		/// <summary>
		/// Reached by a tap or at the end of MoveEvolveText. Either way it stops every running
		/// coroutine and forces the end state.
		/// </summary>
		public void OnClickScreen()
		{
			SoundManager.Instance.StopSE();
			_evolveSE3.PlaySE();
			StopAllCoroutines();
			_starModule.gameObject.SetActive(false);
			_evolveKatagamiController.gameObject.SetActive(false);
			// 文字を一番右に
			_evolveText.GetRectTransform().anchoredPosition = _evolveTextEndPoint;


			// The blast callback may already have added the spinner. The check keeps a second one
			// from being added.
			if (_bgIcon.GetComponent<RotationObject> () == null) {
				_bgIcon.AddComponent<RotationObject>();
			}

			// Started after StopAllCoroutines, so this move is not cancelled.
			StartCoroutine(MoveUnit());
			App.sceneLoader.mainOverlayGO.SetActive(true);

			var evolveStatus = Instantiate(_evolveStatusScreenPrefab);
			evolveStatus.transform.SetParent(this.FindDeep("SubWindows").transform, false);
			evolveStatus.GetRectTransform().anchoredPosition = Vector3.zero;

			// The swap is offered only when both face scenes have finished loading by the time
			// this runs.
			if (_faceScene != null && _afterFaceScene != null)
			{
				
				evolveStatus.GetComponent<EvolveStatusModule>().Initialize(_unitVO, _afterUnitVO, _loadedVoicePath,delegate()
					{
						_superEvolveEffect.StartEffect(delegate() {
							_faceScene.SetActive(false);
							_afterFaceScene.SetActive(true);
						});
					});
			}
			else
			{
				evolveStatus.GetComponent<EvolveStatusModule>().Initialize(_unitVO, _afterUnitVO, _loadedVoicePath, null);
			}



		}

	}
}
