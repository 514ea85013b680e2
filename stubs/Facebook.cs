// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a sign-in service that is not rebuilt here: a plain
// stand-in where Init completes and login succeeds as a local user on a later frame, and ShareLink reports a post
// id. Test controls and records live in FacebookStandIn.
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Test controls and records for the Facebook stand-in. Everything goes back to its default (not initialized,
/// logged out) when EngineHost.Reset raises Resetting.
/// </summary>
public static class FacebookStandIn
{
    /// <summary>A link shared through FB.ShareLink.</summary>
    public class Share
    {
        public Uri contentURL;
        public string contentTitle;
        public string contentDescription;
        public Uri photoURL;
        public string postId;
    }

    /// <summary>Login answers an error and nobody is logged in.</summary>
    public static bool LoginFails;

    /// <summary>The user id of the local user a login signs in.</summary>
    public static string UserId = "10000000000001";

    /// <summary>Links shared, in order.</summary>
    public static readonly List<Share> Shares = new List<Share>();

    /// <summary>Login attempts (LogInWithReadPermissions calls).</summary>
    public static int LoginAttempts;

    static FacebookStandIn()
    {
        EngineHost.Resetting += ResetControls;
    }

    static void ResetControls()
    {
        LoginFails = false;
        UserId = "10000000000001";
        Shares.Clear();
        LoginAttempts = 0;
    }
}

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    internal class StandInResult : ILoginResult, IShareResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string PostId { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }

        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions;
        }
    }

    public static class FB
    {
        private static int postCount;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        static FB()
        {
            EngineHost.Resetting += ResetState;
        }

        private static void ResetState()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            postCount = 0;
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            EngineHost.Later(() =>
            {
                IsInitialized = true;
                Debug.Log("[Facebook stand-in] initialized");
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            FacebookStandIn.LoginAttempts++;
            List<string> granted = permissions != null ? new List<string>(permissions) : new List<string>();
            EngineHost.Later(() =>
            {
                StandInResult result = new StandInResult();
                if (FacebookStandIn.LoginFails)
                {
                    AccessToken.CurrentAccessToken = null;
                    result.Error = "Login failed (Facebook stand-in)";
                    Debug.Log("[Facebook stand-in] login failed");
                }
                else
                {
                    AccessToken.CurrentAccessToken = new AccessToken(FacebookStandIn.UserId, granted);
                    Debug.Log("[Facebook stand-in] logged in as " + FacebookStandIn.UserId);
                }
                if (callback != null) callback(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL,
            FacebookDelegate<IShareResult> callback)
        {
            postCount++;
            FacebookStandIn.Share share = new FacebookStandIn.Share
            {
                contentURL = contentURL,
                contentTitle = contentTitle,
                contentDescription = contentDescription,
                photoURL = photoURL,
                postId = "post-" + postCount
            };
            FacebookStandIn.Shares.Add(share);
            Debug.Log("[Facebook stand-in] shared " + contentURL + " with photo " + photoURL + " as " + share.postId);
            EngineHost.Later(() =>
            {
                if (callback != null) callback(new StandInResult { PostId = share.postId });
            });
        }
    }
}
