// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: the calls go to the active
// social platform, which the Play Games stand-in becomes on Activate. Before that, reports fail.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }

    public interface ISocialPlatform
    {
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (Active == null) { callback?.Invoke(false); return; }
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (Active == null) { callback?.Invoke(new IAchievement[0]); return; }
            Active.LoadAchievements(callback);
        }

        public static void ShowAchievementsUI() => Active?.ShowAchievementsUI();
    }
}
