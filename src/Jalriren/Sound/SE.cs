/*
 * Plays one sound effect while keeping per-name polyphony and source priority, with volume scaled
 * by the saved SE setting. FindSourceAndPlay chooses a source in a fixed order. First it limits
 * simultaneous copies of the same name, then it tries an idle source, then it steals the source of
 * the first playing SE whose priority value is not above this one. Failing all three, the request
 * is dropped silently. Every entry in playingSoundList has to be an SE, because the list is cast
 * with Cast<SE>.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using UnityEngine;

namespace Jalriren.Sound
{
    public class SE : Sound
    {
        private readonly SEData _data;

        public SE(SEData data, List<AudioSource> audioSourceList,
            List<Sound> playingSoundList, List<Sound> pauseSoundList)
            : base(data, audioSourceList, playingSoundList, pauseSoundList)
        {
            _data = data;
        }

        public new SEData data
        {
            get { return _data; }
        }

        public override float volume
        {
            get
            {
                var volumes = SavableSingleton<Settings>.Instance.volumes;
                return volumes.isMuteSE ? 0f : base.volume*volumes.se;
            }
        }

        protected override void FindSourceAndPlay(float fromSec = 0.0f)
        {
            if (isPlaying)
            {
                PlayOnAudioSource(this.source, fromSec);
                return;
            }

            // Counts copies of this same effect already sounding, matched by name.
            var playingSEs = playingSoundList.Cast<SE>().Where(
                    se => se.data.name == data.name).ToList();
            // Example: polyphony 2 with two copies playing. With firstNotePriority the new request
            // is dropped; without it the oldest copy is stopped and its source is reused.
            if (data.polyphony <= playingSEs.Count) // 同時発音可能数に既に達しているとき
            {
                if (data.firstNotePriority)
                {
                    return;
                }
                var se = playingSEs.First();
                if (se != null)
                {
                    var seSource = se.source;
                    se.Stop();
                    PlayOnAudioSource(seSource, fromSec);
                    return;
                }
            }

            // 鳴ってないやつを探す
            var source = audioSourceList.Where(source0 =>
                    source0.isPlaying == false
                ).FirstOrDefault();

            if (source != null)
            {
                PlayOnAudioSource(source, fromSec);
                return;
            }

            // 優先度が低い音を上書く
            var replaceSE = playingSoundList.Cast<SE>().FirstOrDefault(se =>
                    se.data.priority <= data.priority
                );
            if (replaceSE != null)
            {
                var replaceSource = replaceSE.source;
                replaceSE.Stop();
                PlayOnAudioSource(replaceSource, fromSec);
                return;
            }

            // 鳴らせない
        }

        protected override void PlayOnAudioSource(AudioSource source,
            float fromSec = 0.0f)
        {
            // Each source takes the effect's own priority value, which the replacement step above
            // compares against.
            source.priority = data.priority;
            base.PlayOnAudioSource(source, fromSec);
        }
    }
}
