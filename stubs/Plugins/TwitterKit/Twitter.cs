// Stand-in of Twitter Kit for Unity (namespace TwitterKit.Unity): log-in, log-out, the session
// and the tweet composer. There is no Twitter here: a log-in signs nobody in (the failure callback
// gets an ApiError), unless a test's own call set Twitter.standInUserId; a tweet of the signed-in
// user is taken as posted (nobody sits at the composer to change or cancel it).
using System;

namespace TwitterKit.Unity
{
    public class TwitterSession
    {
        public long id;

        internal TwitterSession(long id)
        {
            this.id = id;
        }
    }

    public class ApiError
    {
        public string message;

        internal ApiError(string message)
        {
            this.message = message;
        }
    }

    public static class Twitter
    {
        static long _tweets;

        /// <summary>Not Twitter Kit's: a test sets the id of the user a log-in signs in.</summary>
        public static long standInUserId;

        public static TwitterSession Session { get; private set; }

        public static void LogIn(Action<TwitterSession> successCallback, Action<ApiError> failureCallback)
        {
            if (standInUserId == 0)
            {
                if (failureCallback != null) failureCallback(new ApiError("Log-in cancelled: no Twitter account on this device."));
                return;
            }
            Session = new TwitterSession(standInUserId);
            if (successCallback != null) successCallback(Session);
        }

        public static void LogOut()
        {
            Session = null;
        }

        public static void Compose(TwitterSession session, string imagePath, string text, string[] hashtags,
            Action<string> successCallback, Action<ApiError> failureCallback, Action cancelCallback)
        {
            if (session == null || Session == null || session.id != Session.id)
            {
                if (failureCallback != null) failureCallback(new ApiError("Compose failed: the session is not signed in."));
                return;
            }
            if (successCallback != null) successCallback((++_tweets).ToString());
        }
    }
}
