// Stand-in for UnityEngine's social API (UnityEngine.SocialPlatforms and the static UnityEngine.Social), part of a
// sign-in service that is not rebuilt here: a plain stand-in that forwards to the active platform (Google Play Games
// once activated). Before any platform is activated, a local platform whose user never signs in is active.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
    }

    // What the static Social class forwards to the active platform.
    internal interface IStandInSocialPlatform
    {
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        IAchievement CreateAchievement();
    }

    internal class StandInAchievement : IAchievement
    {
        public string id { get; set; }
    }

    // The platform active before any other is activated: no account, so nothing signs in or is recorded.
    internal class NoSocialPlatform : ISocialPlatform, IStandInSocialPlatform
    {
        private class NoUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }

            public void Authenticate(Action<bool> callback)
            {
                Debug.LogWarning("[Social stand-in] no social platform is active; sign-in fails");
                if (callback != null) EngineHost.Later(() => callback(false));
            }
        }

        private readonly NoUser user = new NoUser();

        public ILocalUser localUser
        {
            get { return user; }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null) EngineHost.Later(() => callback(false));
        }

        public void ShowAchievementsUI()
        {
            Debug.LogWarning("[Social stand-in] no social platform is active; achievements UI not shown");
        }

        public IAchievement CreateAchievement()
        {
            return new StandInAchievement();
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private static ISocialPlatform active;

        static Social()
        {
            EngineHost.Resetting += () => active = null;
        }

        public static ISocialPlatform Active
        {
            get
            {
                if (active == null) active = new NoSocialPlatform();
                return active;
            }
            internal set { active = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            StandIn().ReportScore(score, board, callback);
        }

        public static void ShowAchievementsUI()
        {
            StandIn().ShowAchievementsUI();
        }

        public static IAchievement CreateAchievement()
        {
            return StandIn().CreateAchievement();
        }

        private static IStandInSocialPlatform StandIn()
        {
            IStandInSocialPlatform platform = Active as IStandInSocialPlatform;
            if (platform == null) throw new InvalidOperationException("Social stand-in: the active platform is not a stand-in");
            return platform;
        }
    }
}
