// Stand-in for the Unity engine's social API (UnityEngine.Social, UnityEngine.SocialPlatforms.ISocialPlatform and
// ILocalUser). Until a platform is activated (GooglePlayGames.PlayGamesPlatform.Activate), Social.Active is a plain
// platform with nobody signed in: its sign-in and ReportScore answer false.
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
        void ReportScore(long score, string board, Action<bool> callback);
    }

    /// <summary>The platform Social.Active is until another is activated: no social service, nobody signed in.</summary>
    internal class NoSocialPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser
        {
            get { return this; }
        }

        public bool authenticated
        {
            get { return false; }
        }

        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("Social: no social platform to sign in to");
            if (callback != null)
            {
                callback(false);
            }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Social: can't report score " + score + " to " + board + ", nobody is signed in");
            if (callback != null)
            {
                callback(false);
            }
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
                if (active == null)
                {
                    active = new NoSocialPlatform();
                }
                return active;
            }
            set { active = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }
    }
}
