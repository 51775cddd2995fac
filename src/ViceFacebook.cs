/*
 * Wraps the Facebook SDK and reports results through its three events, each raised only when it
 * has subscribers. Login asks for the read permissions; on success OnLogin fetches the user's name
 * and passes id and name to the game's network as a Facebook login. Succeeded is the common test
 * applied to every SDK result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

// Facebook sign-in, invites and friends, through the Facebook SDK.
public class ViceFacebook
{
    private static readonly string[] Permissions = { "public_profile", "user_friends" };

    public event Action<bool> onLoggedIn;
    public event Action<IEnumerable<string>> onFriendsInvited;
    public event Action<List<string>> onFriendsUsingApp;

    public string avatarUrl
    {
        // Built from the current token's user id; null while not logged in.
        get { return isLoggedIn ? "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/picture?type=large" : null; }
    }

    public bool isLoggedIn
    {
        get { return FB.IsInitialized && FB.IsLoggedIn; }
    }

    public ViceFacebook()
    {
        if (!FB.IsInitialized)
        {
            FB.Init();
        }
    }

    public void Login()
    {
        // The SDK answers later, in OnLogin.
        FB.LogInWithReadPermissions(Permissions, OnLogin);
    }

    public bool CheckPermission(string permission)
    {
        AccessToken token = AccessToken.CurrentAccessToken;
        return token != null && token.Permissions != null && token.Permissions.Contains(permission);
    }

    public void SendInvites()
    {
        FB.AppRequest("Join my Goon Squad!".T("FB_INVITE_MESSAGE"), callback: result =>
        {
            if (Succeeded(result) && onFriendsInvited != null)
            {
                // A failed or cancelled invite raises nothing; a missing recipient list is passed
                // on as an empty array.
                onFriendsInvited(result.To ?? new string[0]);
            }
        });
    }

    // The ids of the player's friends who have the app.
    public void GetFriendsUsingApp(string appId)
    {
        FB.API("/me/friends?fields=id,installed", HttpMethod.GET, result =>
        {
            var friends = new List<string>();
            object data;
            // On failure, or when data is not a list, friends stays empty and the event still
            // fires with it; entries without an id are skipped.
            if (Succeeded(result) && result.ResultDictionary.TryGetValue("data", out data) && data is IEnumerable<object>)
            {
                foreach (var friend in ((IEnumerable<object>)data).OfType<IDictionary<string, object>>())
                {
                    object id;
                    if (friend.TryGetValue("id", out id)) friends.Add(id.ToString());
                }
            }
            if (onFriendsUsingApp != null)
            {
                onFriendsUsingApp(friends);
            }
        });
    }

    private void OnLogin(ILoginResult result)
    {
        // Success needs both a good result and a current token.
        bool success = Succeeded(result) && AccessToken.CurrentAccessToken != null;
        if (success)
        {
            string userId = AccessToken.CurrentAccessToken.UserId;
            // The name request is asynchronous, so onLoggedIn below fires before HandleSocialLogin
            // runs.
            FB.API("/me?fields=name", HttpMethod.GET, me =>
            {
                object name = null;
                if (Succeeded(me)) me.ResultDictionary.TryGetValue("name", out name);
                // A failed name request still logs in, with an empty name.
                Singleton<GameContext>.Instance.Network.HandleSocialLogin(userId, name != null ? name.ToString() : string.Empty, Network.SocialNetwork.FB);
            });
        }
        if (onLoggedIn != null)
        {
            onLoggedIn(success);
        }
    }

    private static bool Succeeded(IResult result)
    {
        // A cancel, any error text or a missing result dictionary counts as failure.
        return result != null && !result.Cancelled && string.IsNullOrEmpty(result.Error) && result.ResultDictionary != null;
    }
}
