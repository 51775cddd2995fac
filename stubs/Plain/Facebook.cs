// Stand-in for the Facebook SDK (Facebook.Unity): the sign-in service is not rebuilt. The person signed in to Facebook on this
// device is DATA/facebook.json {"id", "name", "friends": [{"id", "installed"}]}; without it a login is cancelled. A login keeps
// its token in PlayerPrefs as the SDK keeps it on the device; an invite goes to every friend (the person picks them all).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IAppRequestResult : IResult { IEnumerable<string> To { get; } }
    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IAppRequestResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public bool Cancelled { get; set; }
        public IEnumerable<string> To { get; set; }

        public static Result Cancel()
        {
            return new Result { Cancelled = true, ResultDictionary = new Dictionary<string, object> { { "cancelled", true } } };
        }

        public static Result Of(JSONObject json)
        {
            return new Result { ResultDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json.ToString()) };
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken
        {
            get
            {
                JSONObject account = FB.Account();
                if (account == null || PlayerPrefs.GetString(FB.TokenKey) != account["id"].str) return null;
                // The token is fixed to never expire, unlike tokens from the SDK.
                return new AccessToken { TokenString = "token" + account["id"].str, UserId = account["id"].str,
                    Permissions = PlayerPrefs.GetString(FB.TokenKey + "_permissions").Split(','), ExpirationTime = DateTime.MaxValue };
            }
        }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
        public DateTime ExpirationTime { get; private set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
        internal const string TokenKey = "fb_access_token";

        internal static JSONObject Account()
        {
            string file = Path.Combine(Application.persistentDataPath, "facebook.json");
            return File.Exists(file) ? new JSONObject(File.ReadAllText(file)) : null;
        }

        static IEnumerable<JSONObject> Friends(bool installedOnly)
        {
            JSONObject friends = Account()["friends"];
            return (friends == null ? new List<JSONObject>() : friends.list).Where(f => !installedOnly || (f["installed"] != null && f["installed"].b));
        }

        /// <summary>
        /// Runs onInitComplete at once and ignores the other arguments, whereas the Facebook SDK
        /// initializes asynchronously.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        /// <summary>
        /// No dialog is shown: when the account file exists, every requested permission is stored
        /// as granted, whereas the SDK lets the person decline.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            JSONObject account = Account();
            if (account != null)
            {
                PlayerPrefs.SetString(TokenKey, account["id"].str);
                PlayerPrefs.SetString(TokenKey + "_permissions", string.Join(",", permissions ?? new string[0]));
            }
            if (callback != null) callback(account == null ? Result.Cancel() : Result.Of(JSONObject.Create("{\"user_id\":\"" + account["id"].str + "\"}")));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // Without a callback nothing happens here, and to, filters, excludeIds and
            // maxRecipients are ignored, unlike the SDK's request dialog.
            if (callback == null) return;
            if (!IsLoggedIn) { callback(Result.Cancel()); return; }
            Result sent = Result.Of(JSONObject.Create("{\"request\":\"" + Guid.NewGuid().ToString("N") + "\"}"));
            sent.To = Friends(false).Select(f => f["id"].str).ToList();
            callback(sent);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (callback == null) return;
            if (!IsLoggedIn) { callback(new Result { Error = "not logged in", ResultDictionary = new Dictionary<string, object>() }); return; }
            // Method and formData are ignored, and any query but /me/friends returns the whole
            // account, whereas the Graph API answers each path on its own.
            JSONObject answer = Account().Copy();
            if (query.StartsWith("/me/friends"))
            {
                JSONObject data = new JSONObject(JSONObject.Type.ARRAY);
                foreach (JSONObject friend in Friends(true)) data.Add(friend);
                answer = new JSONObject();
                answer.AddField("data", data);
            }
            callback(Result.Of(answer));
        }
    }
}
