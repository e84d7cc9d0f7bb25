/*
 * Shows frames per second and memory use in the attached Text, refreshed about once a second. The
 * frame rate is capped at 30.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;



namespace Jalriren.LocalDebug {
	[RequireComponent(typeof(Text))]
	public class FpsMeasure : MonoBehaviour {
		private Text _text;
		private int _frameCount;
		private float _nextTime;
    
		// Start is called before the first frame update
		void Start() {
			_text = gameObject.GetComponent<Text>();
			// The first report is one second after Start.
			_nextTime = Time.time + 1.0f;
			Application.targetFrameRate = 30;
		}

		// Update is called once per frame
		void Update() {
			_frameCount++;

			if (Time.time >= _nextTime) {
				uint mono_used = (uint)Profiler.GetMonoUsedSizeLong();
				uint mono_heap = (uint)Profiler.GetMonoHeapSizeLong();
				uint total_used = (uint)Profiler.GetTotalAllocatedMemoryLong();
				uint total_heap = (uint)Profiler.GetTotalReservedMemoryLong();


				// _frameCount holds the frames rendered since the last report. The percentages use
				// double arithmetic so they are not cut to whole numbers by uint division.
				string s = System.String.Format("FPS\t\t: " + _frameCount + "\n" +
					"mono\t:{0}/{1} kb({2:f1}%)\n" +
					"total\t\t:{3}/{4} kb({5:f1}%)\n"
					, mono_used/1024u, mono_heap/ 1024u, 100.0 * mono_used / mono_heap, total_used/1024u, total_heap / 1024u, 100.0 * total_used / total_heap);
					_text.text = s;

				_frameCount = 0;
				// The deadline moves forward one second instead of being reset from Time.time, so
				// reports stay on whole-second marks. After a stall of several seconds,
				// consecutive frames report again until _nextTime catches up.
				_nextTime++;
			}
		}
	}
}
