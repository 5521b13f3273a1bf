// Stand-in for Unity Ads (UnityEngine.Advertisements). No ad is fetched or shown: an ad is ready and
// watched to the end, unless a caller sets ready or result otherwise.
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
        public static bool ready = true;
        public static ShowResult result = ShowResult.Finished;

        public static bool IsReady(string placementId) => ready;

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Unity Ads: " + placementId + " shown, " + result);
            options.resultCallback(result);
        }
    }
}
