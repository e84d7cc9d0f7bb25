/*
 * Plays a movie from StreamingAssets through an AVPro MediaPlayer and, whenever playback finishes,
 * seeks back to the stored loop_head position.
 */
using UnityEngine;
using RenderHeads.Media.AVProVideo;

public class GachaMovieAvm : MonoBehaviour
{
	MediaPlayer mp;
	int loop_head;

	// Use this for initialization
	public void Start ()
	{
		mp = this.GetComponent<MediaPlayer> ();
		mp.Events.AddListener (OnVideoEvent);
	}

	/// <summary>
	/// Start must have run first so the finish listener is registered; loop_head is stored for that
	/// listener to seek to.
	/// </summary>
	public void PlayMovieFile (string movieName, int loop_head)
	{
		this.loop_head = loop_head;
		this.GetComponent<MediaPlayer> ().m_VideoPath = Application.streamingAssetsPath + "/" + movieName;
		this.GetComponent<MediaPlayer> ().Play ();

	}

	public void PlayMovieLoop ()
	{
		GetComponent<MediaPlayer> ().Control.Seek (loop_head);
	}

	/// <summary>
	/// Every event type other than FinishedPlaying is ignored.
	/// </summary>
	public void OnVideoEvent (MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
	{
		if (et != MediaPlayerEvent.EventType.FinishedPlaying) {
			return;
		}
		PlayMovieLoop ();
	}
}
