/*
 * Holds one sound's settings as a serialized component. The player registers it under the
 * component's name, and Sound reads its clip, volume, loop flag and loop region. Values are edited
 * in the inspector and exposed only through read-only properties.
 */
using UnityEngine;

namespace Jalriren.Sound
{
    /// <summary>
    /// 1 つの音の設定（AudioClip、音量、ループとその区間）。プレハブやアセットバンドルの
    /// GameObject に付けて使い、プレイヤーはこのコンポーネント（GameObject）の名前で引く。
    /// </summary>
    public abstract class SoundData : MonoBehaviour
    {
        protected SoundData() : base() {}

        [SerializeField]
        protected AudioClip _audioClip;
        [SerializeField]
        [Range(0f, 1f)]
        protected float _originalVolume = 1f;
        [SerializeField]
        protected bool _loop;
        /// <summary>
        /// ループ区間（サンプル位置）。終点が始点より後ろの時だけ、終点まで来たら始点に戻す。
        /// </summary>
        [SerializeField]
        protected int _loopStartSamplePoint;
        [SerializeField]
        protected int _loopEndSamplePoint;

        public AudioClip audioClip
        {
            get { return _audioClip; }
        }

        public float originalVolume
        {
            get { return _originalVolume; }
        }

        public virtual bool loop
        {
            get { return _loop; }
        }

        public int loopStartSamplePoint
        {
            get { return _loopStartSamplePoint; }
        }

        public int loopEndSamplePoint
        {
            get { return _loopEndSamplePoint; }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, which restores
        /// full volume and no loop or loop region.
        /// </summary>
        protected void Reset()
        {
            _originalVolume = 1f;
            _loop = false;
            _loopStartSamplePoint = 0;
            _loopEndSamplePoint = 0;
        }
    }
}
