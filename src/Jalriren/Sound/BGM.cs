/*
 * Defines the background-music flavour of the sound system: data that always loops, a player that
 * reuses an existing instance for a name, and a sound that plays at top AudioSource priority.
 * BGMPlayer asks BuildSoundInstance for a sound. If one with that name is already playing or
 * paused it is returned, so the same track is never layered. BGM scales its volume by the saved
 * BGM setting and, when no source is free, overwrites the first AudioSource.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using UnityEngine;

namespace Jalriren.Sound
{
    public class BGMData : SoundData
    {
        public BGMData() : base() {}

        /// <summary>
        /// The loop getter ignores the stored field and always answers true, so any clip played
        /// through BGMData repeats.
        /// </summary>
        public override bool loop
        {
            get { return true; }
        }

        /// <summary>
        /// This Reset assigns _loop = true.
        /// </summary>
        private new void Reset()
        {
            _loop = true;
        }
    }

    public class BGMPlayer : SoundPlayer
    {
        public BGMPlayer() : base() {}

        protected override uint polyphony
        {
            get { return 4; }
        }

        protected override Sound BuildSoundInstance(SoundData data,
            List<AudioSource> audioSourceList)
        {
            // Asking to play a track that is already playing returns the same instance instead of
            // starting a second copy.
            if (IsPlaying(data.name))
            {
                return _playingSoundList.First(sound => sound.name == data.name);
            }

            if (IsPause(data.name))
            {
                return _pauseSoundList.First(sound => sound.name == data.name);
            }

            return new BGM((BGMData)data, audioSourceList,
                _playingSoundList, _pauseSoundList);
        }

        /// <summary>
        /// Reports the first playing track's name, or an empty string when nothing plays.
        /// </summary>
        public string playingBGMName
        {
            get
            {
                var bgm = _playingSoundList.FirstOrDefault();
                if (bgm != null) return bgm.name;
                return string.Empty;
            }
        }

        public override void UnPauseAll()
        {
            // Only the most recently paused track resumes; earlier paused tracks stay paused.
            if (_pauseSoundList.Count == 0) return;

            _pauseSoundList.Last().UnPause();
        }
    }

    public class BGM : Sound
    {
        private readonly BGMData _data;

        public BGM(BGMData data,
            List<AudioSource> audioSourceList,
            List<Sound> playingSoundList,
            List<Sound> pauseSoundList)
            : base(data, audioSourceList, playingSoundList, pauseSoundList)
        {
            _data = data;
        }

        public BGMData data
        {
            get { return _data; }
        }

        public override float volume
        {
            get
            {
                var volumes = SavableSingleton<Settings>.Instance.volumes;
                // A mute setting forces 0; otherwise a base of 0.8 with a BGM setting of 0.5 gives
                // 0.4.
                return volumes.isMuteBGM ? 0f : base.volume*volumes.bgm;
            }
        }

        protected override void FindSourceAndPlay(float fromSec = 0f)
        {
            // Replaying a track that is already sounding restarts it on its own source instead of
            // taking another one.
            if (isPlaying)
            {
                PlayOnAudioSource(this.source, fromSec);
                return;
            }

            var source = audioSourceList.Where(source0 =>
                source0.isPlaying == false).FirstOrDefault();

            if (source != null)
            {
                PlayOnAudioSource(source, fromSec);
            }
            else
            {
                // 鳴ってないやつが無いときは、とりあえず先頭のやつを上書く
                PlayOnAudioSource(audioSourceList.First(), fromSec);
            }
        }

        protected override void PlayOnAudioSource(AudioSource source, float fromSec = 0f)
        {
            // 0 is the highest AudioSource priority in Unity, so music is the last thing the audio
            // system drops when voices run out.
            source.priority = 0;
            base.PlayOnAudioSource(source, fromSec);
        }

        public override void UpdateIsPlaying()
        {
            // BGM停止後にisPlayingで参照することがあるので常にfalse
        }
    }
}
