/*
 * Inspector-edited settings for one sound effect: its source priority, how many copies of it may
 * sound at once, and whether an existing copy keeps playing instead of being cut off by a new one.
 */
using UnityEngine;

namespace Jalriren.Sound
{
    public class SEData : SoundData
    {
        public SEData() : base() {}

        [SerializeField]
        [Range(1, 256)]
        private int _priority;
        [SerializeField]
        [Range(1, 4)]
        private int _polyphony;
        [SerializeField]
        private bool _firstNotePriority;

        public int priority
        {
            get { return _priority; }
        }
        public int polyphony
        {
            get { return _polyphony; }
        }
        public bool firstNotePriority
        {
            get { return _firstNotePriority; }
        }

        /// <summary>
        /// Inspector defaults: full volume, no loop, priority 128 and one voice with no first-note
        /// priority.
        /// </summary>
        protected new void Reset()
        {
            _originalVolume = 1f;
            _loop = false;
            _loopStartSamplePoint = 0;
            _loopEndSamplePoint = 0;

            _priority = 128;
            _polyphony = 1;
            _firstNotePriority = false;
        }
    }
}
