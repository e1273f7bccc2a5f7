/*
 * Wraps the ad SDK in a singleton. Awake decides, on mobile platforms through an Android plugin
 * that reports total RAM, whether ads may be shown at all. Start registers this instance for
 * rewarded-video callbacks and initializes rewarded and interstitial ads with the stored consent
 * flag. The static show methods return early when ads are off by RAM or by a no-ads purchase, and
 * otherwise remember the coin reward before showing; the finished callback pays it, saves locally
 * and syncs to the cloud.
 */
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using MusicRacer.PlayerInfo;
using UnityEngine;

namespace MusicRacer.Managers
{
    public class AppodealAdManager : SingletonMonoBeh<AppodealAdManager>, IRewardedVideoAdListener
    {
        #region Appodeal block ==============================================================================
        
        /// <summary>
        /// Coins owed for the rewarded video now on screen; set before the show call and reset to 0
        /// by the finished, closed and failed callbacks.
        /// </summary>
        public static int currReward;

        /// <summary>
        /// False until Awake measures RAM, and it stays false on platforms that are not mobile, so
        /// there the show methods do nothing.
        /// </summary>
        public static bool useAdByRAM;
        private static long totalRAM_bytes;

        /// <summary>
        /// 2^30 bytes (1 GiB); a device must report strictly more than this.
        /// </summary>
        private const long ramThreshold_bytes = 1073741824L;
        
        private const string appKey = "APPODEAL_APP_KEY_PLACEHOLDER";

        /// <summary>
        /// Shows a rewarded video on devices with enough RAM, unless the player bought no-ads and
        /// the caller does not ask to show it always. The reward is paid when the video finishes.
        /// </summary>
        public static void TryShowRewardedVideo(int reward = 0, bool showAlways = false)
        {
            if (!useAdByRAM || (PlayerStorage.CurrData.noAds && !showAlways))
                return;
            // Stored before showing because completion arrives later through
            // onRewardedVideoFinished.
            currReward = reward;
            Appodeal.show(Appodeal.REWARDED_VIDEO);
        }

        
        public static void TryShowRewardedVideoAlways(int reward = 0)
        {
            TryShowRewardedVideo(reward, true);
        }

        
        /// <summary>
        /// Same gating as the rewarded video, without a reward.
        /// </summary>
        public static void TryShowInterstitial(bool showAlways = false)
        {
            if (!useAdByRAM || (PlayerStorage.CurrData.noAds && !showAlways))
                return;
            Appodeal.show(Appodeal.INTERSTITIAL);
        }

        #region RewardedVideoEventListener props
        //for rewarded
        public void onRewardedVideoLoaded(bool precache)
        {
           
        }

        public void onRewardedVideoShown()
        {
            
        }

        public void onRewardedVideoFinished(double amount, string name)
        {
            // The SDK's amount and name are ignored; the payout is the value passed to
            // TryShowRewardedVideo.
            PlayerStorage.CurrData.coins += currReward;
            PlayerStorage.SaveLocal();
            GPGAutoCloudSaving.SyncWithCloud();
            currReward = 0;
        }

        public void onRewardedVideoClosed(bool finished)
        {
            currReward = 0;
        }

        public void onRewardedVideoFailedToLoad()
        {
            currReward = 0;
        }
#endregion


        public bool GetConsent()
        {
            // -1 means the consent window was never answered; both -1 and 0 count as no consent,
            // and any other stored value counts as consent.
            var state = PlayerPrefs.GetInt("GDPR_Consent", -1);
            
            if (state == -1 || state == 0)
            {
                return false;
            }
            
            return true;
        }

#endregion Appodeal block end

        private void Awake()
        {
            
            if (Application.isMobilePlatform)
            {
                // The using blocks release the Java references once the RAM value has been read.
                using (var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var currActivityObj = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var utilsClass =
                            new AndroidJavaClass("com.unityplugins.androidplugins.androidutilslib.AndroidUtilsClass"))
                        {
                            totalRAM_bytes = utilsClass.CallStatic<long>("GetTotalRAM", currActivityObj);
                            useAdByRAM = totalRAM_bytes > ramThreshold_bytes;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the SDK up with this manager as the rewarded-video listener; ads are personalised
        /// only with the player's consent.
        /// </summary>
        private void Start()
        {
            Appodeal.setRewardedVideoCallbacks(this);
            Appodeal.initialize(appKey, Appodeal.REWARDED_VIDEO | Appodeal.INTERSTITIAL, GetConsent());
        }

        void OnApplicationFocus(bool hasFocus){
            
        }
        
    }
}
