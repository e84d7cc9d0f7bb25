/*
 * Player for general sound effects, with up to 16 voices. It builds a new SE for every request and
 * leaves source choice to SE.
 */
using System.Collections.Generic;
using Jalriren.Core;
using UnityEngine;

namespace Jalriren.Sound
{
    public class SEPlayer : SoundPlayer
    {
        public SEPlayer() : base() {}

        protected override uint polyphony
        {
            get { return 16; }
        }

        //SE AudioClip 名
        public static readonly string[] audioClipNames = {
            "se_00_enemystance"
        };

        /// <summary>
        /// Unlike BGMPlayer, a new instance is built even if the same name is already playing; SE
        /// then applies its per-name polyphony limit.
        /// </summary>
        protected override Sound BuildSoundInstance(SoundData data,
            List<AudioSource> audioSourceList)
        {
            return new SE((SEData)data, audioSourceList,
                _playingSoundList, _pauseSoundList);
        }
    }
}
