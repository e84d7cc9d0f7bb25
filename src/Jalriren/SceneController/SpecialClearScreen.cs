/*
 * Runs a timed chapter-complete effect started by Initialize. After PARTICLE_TIME the chapter name
 * appears, and after CHAPTER_TIME it is swapped for the two completion texts scaling in from 10x.
 * END_WAIT_TIME + COMPLETION_TIME seconds later, OnClose fires the callback and destroys the
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Sound;

namespace Jalriren.SceneController
{

	public class SpecialClearScreen : MonoBehaviour { 
						
		private const float PARTICLE_TIME = 1f;
		private const float CHAPTER_TIME  = 1f;
		private const float COMPLETION_TIME = 1f;
		private const float END_WAIT_TIME = 2f;


		[SerializeField]
		private Text _chapterName;
		[SerializeField]
		private GameObject _textKan;
		[SerializeField]
		private GameObject _textKetu;



		System.Action _onClose;


		public void Initialize(string ChapterName, System.Action onClose) {

			_chapterName.text = ChapterName;
			_onClose = onClose;

			_chapterName.gameObject.SetActive(false);
			_textKan.SetActive(false);
			_textKetu.SetActive(false);

			Invoke("setChapterName", PARTICLE_TIME);

		}

		private void setChapterName () {

			_chapterName.gameObject.SetActive(true);

			Invoke("setCompletion", CHAPTER_TIME);
		}

		private void setCompletion(){
			_chapterName.gameObject.SetActive(false);

			_textKan.SetActive(true);
			// The first text settles in half the time of the second (0.5s against 1s), so they
			// land one after the other.
			_textKan.transform.scaleFrom(COMPLETION_TIME*0.5f, new Vector3(10f, 10f, 0f), false);
			_textKetu.SetActive(true);
			_textKetu.transform.scaleFrom(COMPLETION_TIME, new Vector3(10f, 10f, 0f), false);

			Invoke("OnClose", (END_WAIT_TIME + COMPLETION_TIME));
		}

		public void OnClose() {

			if (_onClose != null) {
				_onClose();
			}

			// The object is destroyed after the callback, so a second run needs a new instance.
			Destroy(gameObject);

		}

    }

}
