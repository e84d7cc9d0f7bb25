// Stand-in of Easy Movie Texture's MediaPlayerCtrl component (global namespace). There is no
// video decoding here: a loaded movie shows its first frame on the next frame
// (OnVideoFirstFrameReady) and starts playing by itself, and a movie plays for no time, so the
// frame after it starts it ends (OnEnd) and the game goes on.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public delegate void VideoEnd();
    public delegate void VideoFirstFrameReady();

    public VideoEnd OnEnd;
    public VideoFirstFrameReady OnVideoFirstFrameReady;

    string _path;
    bool _loading;
    bool _playing;
    int _seekPositionMs;

    public void Load(string strFileName)
    {
        _path = strFileName;
        _seekPositionMs = 0;
        _loading = true;
        _playing = false;
    }

    public void Play()
    {
        if (_path != null) _playing = true;
    }

    public void SeekTo(int iSeek)
    {
        _seekPositionMs = iSeek;
    }

    public int GetSeekPosition()
    {
        return _seekPositionMs;
    }

    void Update()
    {
        if (_loading)
        {
            _loading = false;
            _playing = true;
            if (OnVideoFirstFrameReady != null) OnVideoFirstFrameReady();
            return;
        }
        if (!_playing) return;
        _playing = false;
        if (OnEnd != null) OnEnd();
    }
}
