/*
 * Shows Unity log output in an on-screen scrolling Text. A thread-safe handler puts every message
 * from any thread into a locked queue. Update drains the queue into the text only while the view
 * is at the bottom or has nothing to scroll, so the text does not grow while the user has scrolled
 * up. Scroll requests only set a flag, which OnGUI applies later. OnEnable cuts the backlog to 100
 * entries before printing it.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine.Profiling;

namespace Jalriren.LocalDebug {
	public class Logger : MonoBehaviour {
		[SerializeField]
		private Text _text;
		[SerializeField]
		private ScrollRect _scrollRect;
		private bool _initialized;
    private bool _scrollToBottom;

		private Queue<Log> _logQueue = new Queue<Log>();

    private bool ScrolledToBottom
    {
      // A verticalNormalizedPosition of 0 is the bottom, so this is true when the view is within
      // 0.001 of it.
      get { return _scrollRect.verticalNormalizedPosition < 0.001f; }
    }

    private bool CannotScroll
    {
      get { return _scrollRect.verticalScrollbar.size >= 0.999f; }
    }

    /// <summary>
    /// The guard stops a second call from subscribing QueueLog twice, which would show every
    /// message twice.
    /// </summary>
    public void Initialize() {
			if (_initialized)
				return;

			_initialized = true;

			// logMessageReceivedThreaded can fire on worker threads, which is why each access to
			// _logQueue takes its lock.
			Application.logMessageReceivedThreaded += QueueLog;
		}

		void Awake() {
			Initialize();

			// Once the user moves off the bottom, any pending automatic scroll is cancelled so the
			// view does not jump back.
			_scrollRect.onValueChanged.AddListener(data =>
      {
        if (!ScrolledToBottom)
          _scrollToBottom = false;
      });
    }

		void Update () {
			var scrolledToBottom = ScrolledToBottom || CannotScroll;
			if (scrolledToBottom) {
				PrintAllLog();
			}
		}

		void OnEnable() {
			OmitLog();
			PrintAllLog();
		}

    void OnGUI() {
      if (_scrollToBottom) {
        _scrollRect.verticalNormalizedPosition = 0;
        _scrollToBottom = false;
      }
    }

    private void QueueLog(string condition, string stackTrace, LogType type) {
			lock (_logQueue) {
				_logQueue.Enqueue(new Log(condition, stackTrace, type));
			}
    }
		
    private void PrintAllLog() {
			ScrollToBottom();

			Log[] logs;
			// The queue is copied and cleared under one lock, so a message logged in between is
			// neither lost nor printed twice.
			lock (_logQueue) {
				logs = _logQueue.ToArray();
				_logQueue.Clear();
			}

			if (logs.Length < 1)
				return;

			var sb = new StringBuilder(_text.text);

			Log log = null;
			for (var i = 0; i < logs.Length; i++) {
				log = logs[i];
				sb.Append(log.decoratedCondition + "\n");
				if (log.type == LogType.Exception)
					sb.Append(log.stackTrace);
				sb.Append("--\n");
			}

      // With L as the builder length and m as the marker length, this gives L+m-13884 after the
      // division below. For example, L=20000 and m=17 give (80068-55535)/4 = 6133. Removing that
      // many characters and inserting the marker leaves exactly 13884 characters.
      var len = ( sb.Length + "...(省略されました)...\n\n".Length  ) * 4  - 55535;
      len = len / 4;
      
			if (len > 0) {
				sb.Remove(0, len);
				sb.Insert(0, "...(省略されました)...\n\n");
			}

			_text.text = sb.ToString();
			ScrollToBottom();
		}

		/// <summary>
		/// Drops the oldest queued entries until no more than 100 are left, and returns whether any
		/// were dropped.
		/// </summary>
		private bool OmitLog() {
			var omitted = false;
			lock (_logQueue) {
				while (_logQueue.Count > 100) {
					_logQueue.Dequeue();
					omitted = true;
				}
			}
			return omitted;
		}

		private void ScrollToBottom() {
      _scrollToBottom = true;
    }

		private class Log {
			private static uint count = 0;
			/// <summary>
			/// Indices come from a static counter shared by every entry and start at 1.
			/// </summary>
			public Log(string condition, string stackTrace, LogType type) {
				this.rawCondition = condition;
				this.stackTrace = stackTrace;
				this.type = type;
				this.index = ++count;
			}

			public string rawCondition { get; private set; }
			public uint index { get; private set; }

			/// <summary>
			/// If the message parses as JSON, it is returned pretty-printed. If parsing throws, the
			/// exception is swallowed and the raw text is returned.
			/// </summary>
			public string jsonCondition
			{
				get
				{
					JsonData json = null;
        
					try{
					json = JsonMapper.ToObject(this.rawCondition); 
					if( json != null ){
						return JsonHelper.FormatJson( this.rawCondition );
					}
					}catch(Exception){}
					return this.rawCondition;
				}
			}

			public string decoratedCondition {
				get {
					var decorated = string.Empty;
					switch(this.type) {
					case LogType.Error:
					case LogType.Warning:
					case LogType.Exception:
						// Only these three types are wrapped in a rich-text color tag, and
						// colorName gives each of them a non-empty color.
						decorated = "<color=" + this.colorName + ">" + this.jsonCondition + "</color>";
						break;
					default:
						decorated = this.jsonCondition;
						break;
					}
					return this.index.ToString() + " : " + decorated;
				}
			}

			public string stackTrace { get; private set; }
			public LogType type { get; private set; }

			public string colorName {
				get {
					var colorName = string.Empty;
					switch (type) {
					case LogType.Log:
						break;
					case LogType.Warning:
						colorName = "yellow";
						break;
					case LogType.Error:
					case LogType.Exception:
						colorName = "red";
						break;
					}
					return colorName;
				}
			}
		}
	}
}
