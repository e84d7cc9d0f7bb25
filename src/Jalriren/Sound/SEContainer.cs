/*
 * Lets an object in a scene trigger its serialized sound effects. Each effect is registered with
 * the shared SE player the first time it is needed and then played by clip name.
 */
using System.Linq;
using Jalriren.Core;
using UnityEngine;

namespace Jalriren.Sound
{
    public class SEContainer : MonoBehaviour
    {
        [SerializeField] private SEData[] seDatum;

        /// <summary>
        /// 複数のSEを持つObject用
        /// </summary>
        public void PlaySE()
        {
            var seData = seDatum.FirstOrDefault();
            PlaySE(seData);
        }

        public void PlaySEByName(string name)
        {
            // Matches on the AudioClip's name, which is also the key the SE player uses.
            var seData = seDatum.FirstOrDefault(data => data.audioClip.name == name);
            PlaySE(seData);
        }

        private void PlaySE(SEData seData)
        {
            if (seData != null)
            {
                var sePlayer = SoundManager.Instance.sePlayer;
                // Data is added lazily, only when the player does not yet know that clip name, so
                // repeated plays do not register it again.
                if (!sePlayer.IsLoaded(seData.audioClip.name))
                {
                    sePlayer.AddSoundData(seData);
                }
                sePlayer.Play(seData.audioClip.name);
                return;
            }
            // Reached for an empty seDatum or a name with no match; the log shows this component's
            // object name, not the requested clip.
            Debug.unityLogger.LogError("Error", "not exist SE : " + name);
        }
    }
}
