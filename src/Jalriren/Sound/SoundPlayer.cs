/*
 * Owns a fixed set of AudioSources on one GameObject and a registry of SoundData by name, and
 * turns name-based calls into Sound operations. Initialize must run before anything plays, since
 * it creates the sources. Play and FadeIn look up the data and let the subclass build a Sound over
 * the shared source list. The playing and paused lists are changed by the sounds themselves.
 * Update passes the frame time on to every playing sound.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalriren.Sound
{
    /// <summary>
    /// 同じ種類の音（BGM、SE …）を鳴らす。polyphony 個の AudioSource を持ち、登録した SoundData を
    /// 名前で引いて音を作って鳴らす。Update は SoundManager が毎フレーム呼ぶ。
    /// </summary>
    public abstract class SoundPlayer
    {
        /// <summary>
        /// Sounds add and remove themselves here while they play, stop, resume and end.
        /// </summary>
        protected readonly List<Sound> _playingSoundList = new List<Sound>();
        protected readonly List<Sound> _pauseSoundList = new List<Sound>();

        private readonly List<AudioSource> _audioSourceList = new List<AudioSource>();
        private readonly Dictionary<string, SoundData> _soundDataDic = new Dictionary<string, SoundData>();

        protected SoundPlayer() {}

        /// <summary>
        /// 同時に鳴らせる数（持つ AudioSource の数）
        /// </summary>
        protected abstract uint polyphony { get; }

        /// <summary>
        /// data を鳴らす音を作る（すでにある音を使い回してもよい）。
        /// </summary>
        protected abstract Sound BuildSoundInstance(SoundData data,
            List<AudioSource> audioSourceList);

        /// <summary>
        /// owner に polyphony 個の AudioSource を付ける。
        /// </summary>
        public void Initialize(GameObject owner)
        {
            for (var i = 0; i < polyphony; i++)
            {
                _audioSourceList.Add(owner.AddComponent<AudioSource>());
            }
        }

        public bool IsLoaded(string name)
        {
            return _soundDataDic.ContainsKey(name);
        }

        /// <summary>
        /// 同じ名前のデータがあれば置き換える。
        /// </summary>
        public void AddSoundData(SoundData data)
        {
            // The key is data.name, which is also what Sound.name returns, so IsPlaying, IsPause
            // and FadeOut match on the same string.
            _soundDataDic[data.name] = data;
        }

        public bool IsPlaying(string name)
        {
            return _playingSoundList.Any(sound => sound.name == name);
        }

        public bool IsPause(string name)
        {
            return _pauseSoundList.Any(sound => sound.name == name);
        }

        public void Play(string name, float fromSec = 0f)
        {
            var sound = BuildSound(name);
            if (sound != null)
            {
                sound.Play(fromSec);
            }
        }

        public void StopAll()
        {
            // Iterates over a copy because Stop removes each sound from these lists, and changing
            // a List while ForEach walks it throws.
            _playingSoundList.Concat(_pauseSoundList).ToList().ForEach(sound => sound.Stop());
        }

        public virtual void UnPauseAll()
        {
            _pauseSoundList.ToList().ForEach(sound => sound.UnPause());
        }

        /// <summary>
        /// 鳴っていなければ鳴らし始め、sec 秒で設定の音量にする。
        /// </summary>
        public void FadeIn(string name, float sec)
        {
            var sound = BuildSound(name);
            if (sound != null)
            {
                sound.FadeIn(sec);
            }
        }

        /// <summary>
        /// name の音を sec 秒で消して止める。
        /// </summary>
        public void FadeOut(string name, float sec)
        {
            _playingSoundList.Where(sound => sound.name == name).ToList()
                .ForEach(sound => sound.FadeOut(sec));
        }

        public void FadeOutAll(float sec)
        {
            _playingSoundList.ToList().ForEach(sound => sound.FadeOut(sec));
        }

        public void Update(float deltaTime)
        {
            // Iterates over a copy for the same reason: a sound that ends, or finishes fading out,
            // removes itself during its Update.
            _playingSoundList.ToList().ForEach(sound => sound.Update(deltaTime));
        }

        private Sound BuildSound(string name)
        {
            SoundData data;
            // An unknown name logs an error and returns null, so Play and FadeIn then do nothing.
            if (!_soundDataDic.TryGetValue(name, out data))
            {
                Debug.unityLogger.LogError("Error", "not loaded sound : " + name);
                return null;
            }
            return BuildSoundInstance(data, _audioSourceList);
        }
    }
}
