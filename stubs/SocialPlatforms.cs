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
    }

    // The platform active before any other is activated: no account, so nobody is signed in. The game
    // activates Play Games before it signs in, scores or shows achievements.
    internal class NoSocialPlatform : ISocialPlatform
    {
        private class NoUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }

            public void Authenticate(Action<bool> callback)
            {
            }
        }

        private readonly NoUser user = new NoUser();

        public ILocalUser localUser
        {
            get { return user; }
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

        // The game never creates one (its getAchievement is not called).
        public static IAchievement CreateAchievement()
        {
            return null;
        }

        private static IStandInSocialPlatform StandIn()
        {
            IStandInSocialPlatform platform = Active as IStandInSocialPlatform;
            if (platform == null) throw new InvalidOperationException("Social stand-in: the active platform is not a stand-in");
            return platform;
        }
    }
}
