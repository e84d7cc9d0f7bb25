// Stand-in of AVPro Video's MediaPlayer component, v1 API (namespace RenderHeads.Media.AVProVideo).
// There is no video decoding here: a movie plays for no time, so on the frame after Play the
// player sends Started and then FinishedPlaying to Events' listeners, and the game goes on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None }

    public class MediaPlayerEvent
    {
        public enum EventType { Started, FinishedPlaying }

        readonly List<Action<MediaPlayer, EventType, ErrorCode>> _listeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call) { _listeners.Add(call); }

        internal void Invoke(MediaPlayer mp, EventType et, ErrorCode errorCode)
        {
            foreach (var listener in _listeners.ToArray()) listener(mp, et, errorCode);
        }
    }

    public interface IMediaControl
    {
        /// <summary>Moves the play position to timeMs milliseconds.</summary>
        void Seek(float timeMs);
    }

    public class MediaPlayer : MonoBehaviour
    {
        public string m_VideoPath;

        readonly MediaPlayerEvent _events = new MediaPlayerEvent();
        readonly MediaControl _control = new MediaControl();
        bool _playing;

        class MediaControl : IMediaControl
        {
            public float positionMs;
            public void Seek(float timeMs) { positionMs = timeMs; }
        }

        public MediaPlayerEvent Events { get { return _events; } }

        public IMediaControl Control { get { return _control; } }

        public void Play()
        {
            _playing = true;
        }

        void Update()
        {
            if (!_playing) return;
            _playing = false;
            _events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
            _events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }
    }
}
