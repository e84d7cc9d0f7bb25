/*
 * Tracks one playing or paused clip and keeps it in step with the AudioSources and sound lists
 * owned by its SoundPlayer. A subclass picks an AudioSource in FindSourceAndPlay and hands it to
 * PlayOnAudioSource. That method stops whatever other sound held the source, starts the clip and
 * moves this sound into the playing list. Update must be called every frame while the sound plays:
 * it notices the clip ending, advances any fade, wraps the custom loop region and writes volume
 * times fade rate to the source. Stop and a natural end both take the sound out of the playing
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalriren.Sound
{
    /// <summary>
    /// 鳴っている（または一時停止中の）音 1 つ。プレイヤーが持つ AudioSource のどれかで鳴らし、
    /// 鳴っている間はプレイヤーの再生中リスト、一時停止中は一時停止リストに入る。
    /// </summary>
    public abstract class Sound
    {
        private readonly SoundData _data;
        /// <summary>
        /// These lists belong to the player and are shared by every sound it builds; each sound
        /// adds and removes itself directly.
        /// </summary>
        private readonly List<AudioSource> _audioSourceList;
        private readonly List<Sound> _playingSoundList;
        private readonly List<Sound> _pauseSoundList;

        /// <summary>
        /// Stop does not clear this, so a stopped or finished sound still remembers its last
        /// source, and UnPause resumes on it.
        /// </summary>
        private AudioSource _source;
        private bool _isPlaying;

        /// <summary>フェードの倍率（0〜1）</summary>
        private float _fadeRate = 1f;
        /// <summary>1 秒あたりのフェード倍率の変化。0 ならフェードしていない</summary>
        private float _fadeSpeed;

        protected Sound(SoundData data,
            List<AudioSource> audioSourceList,
            List<Sound> playingSoundList,
            List<Sound> pauseSoundList)
        {
            _data = data;
            _audioSourceList = audioSourceList;
            _playingSoundList = playingSoundList;
            _pauseSoundList = pauseSoundList;
        }

        public SoundData data
        {
            get { return _data; }
        }

        public string name
        {
            get { return _data.name; }
        }

        /// <summary>今この音を鳴らしている（一時停止中なら止めている）AudioSource</summary>
        public AudioSource source
        {
            get { return _source; }
        }

        public bool isPlaying
        {
            get { return _isPlaying; }
        }

        protected List<AudioSource> audioSourceList
        {
            get { return _audioSourceList; }
        }

        protected List<Sound> playingSoundList
        {
            get { return _playingSoundList; }
        }

        /// <summary>
        /// 設定による音量。実際の音量はこれにフェードの倍率を掛けたもの。
        /// </summary>
        public virtual float volume
        {
            get { return _data.originalVolume; }
        }

        /// <summary>
        /// Resets the fade, so a sound left half-faded starts again at full volume.
        /// </summary>
        public void Play(float fromSec = 0f)
        {
            _fadeRate = 1f;
            _fadeSpeed = 0f;
            FindSourceAndPlay(fromSec);
        }

        /// <summary>
        /// 空いている AudioSource を探して鳴らす。どれで鳴らすか（鳴らさないか）は音の種類ごとに決める。
        /// </summary>
        protected abstract void FindSourceAndPlay(float fromSec = 0f);

        protected virtual void PlayOnAudioSource(AudioSource source, float fromSec = 0f)
        {
            // その AudioSource を使っていた別の音は、ここで止まる
            var previous = _playingSoundList.Concat(_pauseSoundList)
                .FirstOrDefault(sound => sound != this && sound._source == source);
            // The lookup also covers the paused list and must run before _source is reassigned.
            // previous.Stop halts this same source before the new clip is set on it.
            if (previous != null)
            {
                previous.Stop();
            }

            _source = source;
            source.clip = _data.audioClip;
            source.loop = _data.loop;
            source.time = fromSec;
            // Volume is written before Play so the clip never starts at the source's old volume.
            source.volume = volume*_fadeRate;
            source.Play();

            _isPlaying = true;
            // Replaying a sound that is already playing keeps a single list entry, and a paused
            // one moves back to the playing list.
            _pauseSoundList.Remove(this);
            if (!_playingSoundList.Contains(this))
            {
                _playingSoundList.Add(this);
            }
        }

        /// <summary>
        /// Also works on a sound that never got a source: then only the flags and lists change.
        /// </summary>
        public void Stop()
        {
            if (_source != null)
            {
                _source.Stop();
            }
            _isPlaying = false;
            _fadeSpeed = 0f;
            _playingSoundList.Remove(this);
            _pauseSoundList.Remove(this);
        }

        /// <summary>
        /// Acts only on a sound in the paused list, resumes the same source, and appends the sound
        /// to the end of the playing list.
        /// </summary>
        public void UnPause()
        {
            if (!_pauseSoundList.Contains(this))
            {
                return;
            }
            _source.UnPause();
            _isPlaying = true;
            _pauseSoundList.Remove(this);
            _playingSoundList.Add(this);
        }

        /// <summary>
        /// 鳴っていなければ音量 0 から鳴らし始め、sec 秒で設定の音量まで上げる。
        /// </summary>
        public void FadeIn(float sec)
        {
            // FindSourceAndPlay starts the clip at whatever fade rate an earlier fade left, unlike
            // Play, which resets it to 1. The rate is then dropped to 0, and ApplyVolume at the
            // end writes that 0 within the same call.
            if (!_isPlaying)
            {
                FindSourceAndPlay();
                _fadeRate = 0f;
            }
            // A sound that is already playing keeps its current rate. Fading in from 0.4 over 2 s
            // uses speed 0.5 and reaches 1 after 1.2 s.
            if (sec <= 0f)
            {
                _fadeRate = 1f;
                _fadeSpeed = 0f;
            }
            else
            {
                _fadeSpeed = 1f/sec;
            }
            ApplyVolume();
        }

        /// <summary>
        /// sec 秒で音量を 0 まで下げて止める。
        /// </summary>
        public void FadeOut(float sec)
        {
            // A zero or negative time stops at once. Otherwise the fade starts from the current
            // rate, and Update stops the sound when the rate reaches 0.
            if (sec <= 0f)
            {
                Stop();
                return;
            }
            _fadeSpeed = -1f/sec;
        }

        /// <summary>
        /// 毎フレーム呼ばれる。鳴り終わりの確認、フェード、ループ区間、設定の音量の反映をする。
        /// </summary>
        public void Update(float deltaTime)
        {
            UpdateIsPlaying();
            if (!_isPlaying)
            {
                return;
            }

            // With sec = 2 the speed is 0.5 per second, so at deltaTime 0.1 the rate moves 0.05
            // each frame; Clamp01 keeps it within 0..1.
            if (_fadeSpeed != 0f)
            {
                _fadeRate = Mathf.Clamp01(_fadeRate + _fadeSpeed*deltaTime);
                // Stop takes the sound out of the lists; the return skips the loop and volume
                // steps for the stopped source.
                if (_fadeSpeed < 0f && _fadeRate <= 0f)
                {
                    Stop();
                    return;
                }
                if (_fadeSpeed > 0f && _fadeRate >= 1f)
                {
                    _fadeSpeed = 0f;
                }
            }

            // Jumps back by the region length and keeps any overshoot, for example start 1000, end
            // 5000, position 5020 gives 1020. This needs loop on and start before end.
            if (_data.loop && _data.loopStartSamplePoint < _data.loopEndSamplePoint
                && _source.timeSamples >= _data.loopEndSamplePoint)
            {
                _source.timeSamples -= _data.loopEndSamplePoint - _data.loopStartSamplePoint;
            }

            ApplyVolume();
        }

        /// <summary>
        /// 鳴り終わった音を再生中リストから外す。
        /// </summary>
        public virtual void UpdateIsPlaying()
        {
            // Catches a clip that ended by itself because its source no longer plays; only the
            // playing list is touched.
            if (_isPlaying && !_source.isPlaying)
            {
                _isPlaying = false;
                _fadeSpeed = 0f;
                _playingSoundList.Remove(this);
            }
        }

        private void ApplyVolume()
        {
            if (_source != null)
            {
                _source.volume = volume*_fadeRate;
            }
        }
    }
}
