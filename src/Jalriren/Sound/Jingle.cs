/*
 * Adds jingles as a variant of sound effects. JingleData is plain SEData, so jingles use SE volume
 * and SE replacement rules. JinglePlayer allows one voice and builds a new Jingle for each
 * request, and Jingle only narrows the data property to JingleData.
 */
using System.Collections.Generic;
using Jalriren.Core;
using UnityEngine;

namespace Jalriren.Sound
{
    public class JingleData : SEData
    {
        public JingleData() : base() {}
    }

    public class JinglePlayer : SoundPlayer
    {
        public JinglePlayer() : base() {}

        protected override uint polyphony
        {
            // With one voice, a new jingle has to take over the only source or be skipped,
            // following the SE rules.
            get { return 1; }
        }

        protected override Sound BuildSoundInstance(SoundData data,
            List<AudioSource> audioSourceList)
        {
            return new Jingle((JingleData)data, audioSourceList,
                _playingSoundList, _pauseSoundList);
        }
    }

    public class Jingle : SE
    {
        private readonly JingleData _data;

        public Jingle(JingleData data, List<AudioSource> audioSourceList,
            List<Sound> playingSoundList, List<Sound> pauseSoundList)
            : base(data, audioSourceList, playingSoundList, pauseSoundList)
        {
            _data = data;
        }

        public new JingleData data
        {
            get { return _data; }
        }
    }
}
