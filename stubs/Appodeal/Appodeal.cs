// Stand-in for the ad SDK (Appodeal): nothing is downloaded or shown. An ad "plays" at once and
// is printed; a rewarded video reports shown, finished and closed to the registered listener.
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoShown();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        public const int INTERSTITIAL = 3;
        public const int REWARDED_VIDEO = 128;

        static IRewardedVideoAdListener rewardedListener;
        static int initializedTypes;

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) => rewardedListener = listener;

        public static void initialize(string appKey, int adTypes, bool hasConsent)
        {
            initializedTypes = adTypes;
            EngineHost.Print($"ads: initialised ({(hasConsent ? "personalised" : "non-personalised")})");
            // The loaded callback fires at once, inside initialize, while the real SDK calls it
            // only after an ad has been fetched; hasConsent changes only the printed text here.
            if ((adTypes & REWARDED_VIDEO) != 0) rewardedListener?.onRewardedVideoLoaded(false);
        }

        public static bool show(int adType)
        {
            if ((initializedTypes & adType) == 0) return false;
            if (adType == REWARDED_VIDEO)
            {
                EngineHost.Print("ads: rewarded video played");
                rewardedListener?.onRewardedVideoShown();
                rewardedListener?.onRewardedVideoFinished(1, "reward");
                rewardedListener?.onRewardedVideoClosed(true);
            }
            else EngineHost.Print("ads: interstitial played");
            return true;
        }

        internal static void Reset() { rewardedListener = null; initializedTypes = 0; }
    }
}
