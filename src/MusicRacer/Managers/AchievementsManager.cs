/*
 * Grants platform achievements for the characters and levels the player has already unlocked.
 * After each cloud-save sync, and only if the player is signed in, it loads the achievement list
 * once. It then starts two coroutines, one per catalogue, which compare unlocked item names with
 * the catalogue and report each matching achievement that is not yet completed.
 */
using MusicRacer.PlayerInfo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MusicRacer.Managers {
  public class AchievementsManager: SingletonMonoBeh<AchievementsManager>{
    public List<PriceItem> allCharacters;
    public List<PriceItem> allLevels;

    public void CheckAchievements() {
      Social.LoadAchievements(
       achievements => {
         StartCoroutine( CheckList( achievements,
           PlayerStorage.CurrData.unlockedCharacters, allCharacters
         ) );
         StartCoroutine( CheckList( achievements,
           PlayerStorage.CurrData.unlockedLevels, allLevels
         ) );
       }
       );
    }

    private void Awake() {
      GPGAutoCloudSaving.OnSyncEnd += OnSyncEnd;
    }

    private void OnSyncEnd( string save ) {
      if ( GPGManager.IsAuthenticated ) {
        CheckAchievements();
      }
    }

    private IEnumerator CheckList(
      IAchievement[] achievements,
      List<string> list,
      List<PriceItem> target
      ) {
      // A random realtime delay of 0–1 s, so the two coroutines started together usually don't
      // send their reports at the same moment.
      yield return new WaitForSecondsRealtime( Random.Range( 0f, 1f ) );
      List<string> idToAchieve = new List<string>();
      HashSet<string> completed = new HashSet<string>();
      for ( int i = 0; i < achievements.Length; i++ ) {
        if ( achievements[i].completed ) {
          completed.Add( achievements[i].id );
        }
      }
      for ( int i = 0; i < target.Count; i++ ) {
        for ( int j = 0; j < list.Count; j++ ) {
          if ( target[i].itemName == list[j]
            && !completed.Contains( target[i].achievement_id )
            ) {
            idToAchieve.Add( target[i].achievement_id );
            // Stops at the first match, so an item listed twice as unlocked is queued only once.
            break;
          }
        }
      }
      for ( int i = 0; i < idToAchieve.Count; i++ ) {
        // Reports are half a second apart; for example, three pending achievements finish about
        // 1.5 s after the initial delay.
        yield return new WaitForSecondsRealtime( 0.5f );
        Social.ReportProgress( idToAchieve[i], 100, x => { } );
      }
    }
  }
}
