// Stand-in for the Google Play Games plugin (GooglePlayGames, .BasicApi, .BasicApi.SavedGame), a sign-in service
// that is not rebuilt here: a plain stand-in where sign-in succeeds as a local player on a later frame, saved games
// are kept in memory by file name (bytes and description), and scores, achievement steps and shown UIs are
// recorded in PlayGamesStandIn for tests.
using System;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Test controls and records for the Google Play Games stand-in. Everything goes back to its default (and the
/// saved games are emptied) when EngineHost.Reset raises Resetting.
/// </summary>
public static class PlayGamesStandIn
{
    /// <summary>A saved game as the stand-in keeps it.</summary>
    public class SavedFile
    {
        public byte[] data = new byte[0];
        public string description = string.Empty;
    }

    /// <summary>A score reported through Social.ReportScore.</summary>
    public class ScoreReport
    {
        public long score;
        public string leaderboardId;
    }

    /// <summary>Sign-in answers false and the user stays signed out.</summary>
    public static bool SignInFails;

    /// <summary>OpenWithAutomaticConflictResolution answers an error status.</summary>
    public static bool OpenFails;

    /// <summary>ReadBinaryData answers an error status.</summary>
    public static bool ReadFails;

    /// <summary>The saved games by file name. A test may read them or put a file in place before a load.</summary>
    public static readonly Dictionary<string, SavedFile> Saves = new Dictionary<string, SavedFile>();

    /// <summary>Scores reported while signed in, in order.</summary>
    public static readonly List<ScoreReport> Scores = new List<ScoreReport>();

    /// <summary>Achievement steps reported while signed in, summed per achievement id.</summary>
    public static readonly Dictionary<string, int> AchievementSteps = new Dictionary<string, int>();

    /// <summary>Leaderboard ids whose UI was shown while signed in, in order.</summary>
    public static readonly List<string> LeaderboardsShown = new List<string>();

    /// <summary>How often the achievements UI was shown while signed in.</summary>
    public static int AchievementsShown;

    static PlayGamesStandIn()
    {
        EngineHost.Resetting += ResetControls;
    }

    static void ResetControls()
    {
        SignInFails = false;
        OpenFails = false;
        ReadFails = false;
        Saves.Clear();
        Scores.Clear();
        AchievementSteps.Clear();
        LeaderboardsShown.Clear();
        AchievementsShown = 0;
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork
    }

    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success = 1,
        InternalError = -2
    }

    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime
    }

    public interface ISavedGameMetadata
    {
        string Description { get; }
    }

    public class SavedGameMetadataUpdate
    {
        internal readonly string description;

        private SavedGameMetadataUpdate(string description)
        {
            this.description = description;
        }

        public class Builder
        {
            private string description;

            /// <summary>
            /// The played time is ignored in this stub and never stored, unlike the plugin, whose
            /// update carries the new total played time into the saved game's metadata.
            /// </summary>
            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
            {
                return this;
            }

            public Builder WithUpdatedDescription(string newDescription)
            {
                description = newDescription;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate(description);
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    internal class StandInSavedGameMetadata : ISavedGameMetadata
    {
        internal readonly string filename;

        internal StandInSavedGameMetadata(string filename, string description)
        {
            this.filename = filename;
            Description = description;
        }

        public string Description { get; private set; }

        public override string ToString()
        {
            return "saved game '" + filename + "'";
        }
    }

    // Saved games in PlayGamesStandIn.Saves; every answer comes on a later frame like the real client's.
    internal class StandInSavedGameClient : ISavedGameClient
    {
        /// <summary>
        /// The data source and the resolution strategy are ignored in this stub: each file name
        /// maps to a single in-memory copy, so no conflict can arise, unlike the plugin, which
        /// reads from cache or network and chooses between conflicting copies using the strategy. A
        /// file that was never committed still opens successfully here, with an empty description.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            SavedGameRequestStatus status;
            ISavedGameMetadata metadata = null;
            if (PlayGamesStandIn.OpenFails) status = SavedGameRequestStatus.InternalError;
            else
            {
                PlayGamesStandIn.SavedFile file;
                PlayGamesStandIn.Saves.TryGetValue(filename, out file);
                metadata = new StandInSavedGameMetadata(filename, file != null ? file.description : string.Empty);
                status = SavedGameRequestStatus.Success;
            }
            EngineHost.Later(() => callback(status, metadata));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            StandInSavedGameMetadata game = metadata as StandInSavedGameMetadata;
            SavedGameRequestStatus status;
            byte[] data = null;
            if (PlayGamesStandIn.ReadFails) status = SavedGameRequestStatus.InternalError;
            else
            {
                PlayGamesStandIn.SavedFile file;
                data = PlayGamesStandIn.Saves.TryGetValue(game.filename, out file) && file.data != null
                    ? (byte[])file.data.Clone()
                    : new byte[0];
                status = SavedGameRequestStatus.Success;
            }
            EngineHost.Later(() => completedCallback(status, data));
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            StandInSavedGameMetadata game = metadata as StandInSavedGameMetadata;
            PlayGamesStandIn.SavedFile file;
            if (!PlayGamesStandIn.Saves.TryGetValue(game.filename, out file))
            {
                file = new PlayGamesStandIn.SavedFile();
                PlayGamesStandIn.Saves[game.filename] = file;
            }
            file.data = (byte[])updatedBinaryData.Clone();
            if (updateForMetadata != null && updateForMetadata.description != null) file.description = updateForMetadata.description;
            ISavedGameMetadata written = new StandInSavedGameMetadata(game.filename, file.description);
            if (callback != null) EngineHost.Later(() => callback(SavedGameRequestStatus.Success, written));
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, IStandInSocialPlatform
    {
        private static PlayGamesPlatform instance;

        private class LocalPlayer : ILocalUser
        {
            private bool signedIn;
            private bool signingIn;
            private readonly List<Action<bool>> waiting = new List<Action<bool>>();

            public bool authenticated
            {
                get { return signedIn; }
            }

            public void Authenticate(Action<bool> callback)
            {
                if (callback != null) waiting.Add(callback);
                if (signingIn) return;
                signingIn = true;
                EngineHost.Later(() =>
                {
                    signingIn = false;
                    signedIn = signedIn || !PlayGamesStandIn.SignInFails;
                    Log(signedIn ? "signed in as the local player" : "sign-in failed");
                    bool result = signedIn;
                    Action<bool>[] callbacks = waiting.ToArray();
                    waiting.Clear();
                    foreach (Action<bool> cb in callbacks) cb(result);
                });
            }
        }

        private readonly LocalPlayer player = new LocalPlayer();
        private readonly StandInSavedGameClient savedGameClient;

        static PlayGamesPlatform()
        {
            EngineHost.Resetting += () =>
            {
                instance = null;
                DebugLogEnabled = false;
            };
        }

        private PlayGamesPlatform()
        {
            savedGameClient = new StandInSavedGameClient();
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null) instance = new PlayGamesPlatform();
                return instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (instance != null)
            {
                Log("already initialized; ignoring InitializeInstance");
                return;
            }
            instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return player; }
        }

        public ISavedGameClient SavedGame
        {
            get
            {
                return savedGameClient;
            }
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            if (!player.authenticated)
            {
                Debug.LogError("[Play Games stand-in] ShowLeaderboardUI can only be called after authentication");
                return;
            }
            PlayGamesStandIn.LeaderboardsShown.Add(leaderboardId);
            Debug.Log("[Play Games stand-in] leaderboard UI shown: " + leaderboardId);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            bool ok = player.authenticated && !string.IsNullOrEmpty(achievementID);
            if (ok)
            {
                int total;
                PlayGamesStandIn.AchievementSteps.TryGetValue(achievementID, out total);
                PlayGamesStandIn.AchievementSteps[achievementID] = total + steps;
                Log("achievement " + achievementID + " incremented by " + steps);
            }
            if (callback != null) EngineHost.Later(() => callback(ok));
        }

        void IStandInSocialPlatform.ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = player.authenticated;
            if (ok)
            {
                PlayGamesStandIn.Scores.Add(new PlayGamesStandIn.ScoreReport { score = score, leaderboardId = board });
                Log("score " + score + " reported to " + board);
            }
            if (callback != null) EngineHost.Later(() => callback(ok));
        }

        void IStandInSocialPlatform.ShowAchievementsUI()
        {
            if (!player.authenticated)
            {
                Debug.LogError("[Play Games stand-in] ShowAchievementsUI can only be called after authentication");
                return;
            }
            PlayGamesStandIn.AchievementsShown++;
            Debug.Log("[Play Games stand-in] achievements UI shown");
        }

        private static void Log(string message)
        {
            if (DebugLogEnabled) Debug.Log("[Play Games stand-in] " + message);
        }
    }
}
