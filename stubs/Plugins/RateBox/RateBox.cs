// Stand-in of PaperPlaneTools' RateBox (namespace PaperPlaneTools): the "rate this app" prompt.
// It keeps its counters in PlayerPrefs (so they last from run to run), shows the prompt through
// the game's alert adapter when its conditions are met (enough custom events, not rated or
// rejected, the postpone cool-down over) or when forced, and records the player's answer.
using System;
using LitJson;
using UnityEngine;

namespace PaperPlaneTools
{
    public class RateBoxSettings
    {
        /// <summary>Use the iOS in-app review sheet where there is one; an Android device has none.</summary>
        public bool UseIOSReview;
    }

    public class RateBoxTextSettings
    {
        public string Title = "Rate This App";
        public string Message = "If you enjoy this app, would you mind taking a moment to rate it?";
        public string RateButtonTitle = "Rate";
        public string PostponeButtonTitle = "Later";
        /// <summary>An empty title leaves the reject button out.</summary>
        public string RejectButtonTitle = "No, thanks";
    }

    public class RateBoxConditions
    {
        public int PostponeCooldownInSeconds = 24 * 60 * 60;
        public int MinCustomEventsCount;
    }

    public class RateBoxStatistics
    {
        const string Key = "PaperPlaneTools.RateBox.Statistics";

        int _customEventCount;
        internal long postponedAt;
        internal bool rated;
        internal bool rejected;

        public int CustomEventCount
        {
            get { return _customEventCount; }
            set
            {
                _customEventCount = value;
                Save();
            }
        }

        internal static RateBoxStatistics Load()
        {
            var statistics = new RateBoxStatistics();
            var json = PlayerPrefs.GetString(Key, "");
            if (json.Length == 0) return statistics;
            var data = JsonMapper.ToObject(json);
            statistics._customEventCount = (int)data["customEventCount"];
            statistics.postponedAt = (long)data["postponedAt"];
            statistics.rated = (bool)data["rated"];
            statistics.rejected = (bool)data["rejected"];
            return statistics;
        }

        internal void Save()
        {
            var data = new JsonData();
            data["customEventCount"] = _customEventCount;
            data["postponedAt"] = postponedAt;
            data["rated"] = rated;
            data["rejected"] = rejected;
            PlayerPrefs.SetString(Key, data.ToJson());
            PlayerPrefs.Save();
        }

        internal static void Delete()
        {
            PlayerPrefs.DeleteKey(Key);
            PlayerPrefs.Save();
        }
    }

    /// <summary>A button of the prompt: its title and what a tap on it does.</summary>
    public class AlertButton
    {
        public readonly string Title;
        public readonly Action Handler;

        internal AlertButton(string title, Action handler)
        {
            Title = title;
            Handler = handler;
        }
    }

    /// <summary>What shows the prompt: the game's own alert window.</summary>
    public interface IAlertPlatformAdapter
    {
        /// <summary>positive: rate, neutral: later, negative: never (null when left out).</summary>
        void Show(string title, string message, AlertButton positiveButton, AlertButton neutralButton, AlertButton negativeButton);
    }

    public class RateBox
    {
        static RateBox _instance;

        string _appUrl;
        RateBoxConditions _conditions = new RateBoxConditions();
        RateBoxTextSettings _textSettings = new RateBoxTextSettings();
        RateBoxSettings _settings = new RateBoxSettings();
        RateBoxStatistics _statistics;

        public static RateBox Instance { get { return _instance ?? (_instance = new RateBox()); } }

        public IAlertPlatformAdapter AlertAdapter { get; set; }

        public RateBoxStatistics Statistics { get { return _statistics ?? (_statistics = RateBoxStatistics.Load()); } }

        public void Init(string appUrl, RateBoxConditions conditions, RateBoxTextSettings textSettings, RateBoxSettings settings)
        {
            _appUrl = appUrl;
            _conditions = conditions ?? new RateBoxConditions();
            _textSettings = textSettings ?? new RateBoxTextSettings();
            _settings = settings ?? new RateBoxSettings();
            _statistics = RateBoxStatistics.Load();
        }

        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        /// <summary>Shows the prompt if its conditions are met.</summary>
        public void Show()
        {
            var s = Statistics;
            if (s.rated || s.rejected) return;
            if (s.CustomEventCount < _conditions.MinCustomEventsCount) return;
            if (Now - s.postponedAt < _conditions.PostponeCooldownInSeconds) return;
            ForceShow();
        }

        /// <summary>Shows the prompt whatever the conditions.</summary>
        public void ForceShow()
        {
            if (AlertAdapter == null)
            {
                Debug.LogWarning("RateBox: no alert adapter to show the prompt with");
                return;
            }
            var s = Statistics;
            var rate = new AlertButton(_textSettings.RateButtonTitle, () =>
            {
                s.rated = true;
                s.Save();
                Application.OpenURL(_appUrl);
            });
            var postpone = new AlertButton(_textSettings.PostponeButtonTitle, () =>
            {
                s.postponedAt = Now;
                s.Save();
            });
            AlertButton reject = null;
            if (!string.IsNullOrEmpty(_textSettings.RejectButtonTitle))
            {
                reject = new AlertButton(_textSettings.RejectButtonTitle, () =>
                {
                    s.rejected = true;
                    s.Save();
                });
            }
            AlertAdapter.Show(_textSettings.Title, _textSettings.Message, rate, postpone, reject);
        }

        public void IncrementCustomCounter(int by = 1)
        {
            Statistics.CustomEventCount += by;
        }

        public void ClearStatistics()
        {
            RateBoxStatistics.Delete();
            _statistics = new RateBoxStatistics();
        }
    }
}
