// Stand-in for Unity Ads (UnityEngine.Advertisements): Initialize, IsReady after Initialize, and
// Show, which plays nothing and reports ShowResult.Finished on a later frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        private static bool _initialized;

        public static void Initialize(string gameId, bool testMode)
        {
            _initialized = true;
            Engine.Print("[ads] initialized");
        }

        public static bool IsReady(string placementId) => _initialized;

        public static void Show(string placementId, ShowOptions options)
        {
            Engine.Print("[ads] showing " + placementId);
            LeanTween.delayedCall(0.1f, () =>
            {
                Engine.Print("[ads] finished " + placementId);
                options?.resultCallback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
