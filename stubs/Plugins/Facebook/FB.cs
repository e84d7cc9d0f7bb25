// Stand-in of the Facebook SDK for Unity (namespace Facebook.Unity): FB's log-in, log-out and
// Graph API call, AccessToken and the result types. There is no Facebook here: a log-in signs
// nobody in (the result comes back cancelled), unless a test's own call set FB.standInUserId.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }

        internal AccessToken(string userId)
        {
            UserId = userId;
        }
    }

    public static class FB
    {
        /// <summary>Not the SDK's: a test sets the id of the user a log-in signs in.</summary>
        public static string standInUserId;

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var result = new Result();
            if (string.IsNullOrEmpty(standInUserId)) result.Cancelled = true;
            else AccessToken.CurrentAccessToken = new AccessToken(standInUserId);
            if (callback != null) callback(result);
        }

        /// <summary>Only the call the game makes: DELETE /me/permissions/ revokes the app's
        /// permissions of the signed-in user.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var result = new Result();
            if (!IsLoggedIn) result.Error = "An active access token must be used to query information about the current user.";
            else if (method != HttpMethod.DELETE || query.Trim('/') != "me/permissions") result.Error = "Unsupported request: " + method + " " + query;
            if (callback != null) callback(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }
    }
}
