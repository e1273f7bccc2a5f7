/*
 * Keeps the current quality level name, stored in PlayerPrefs under QualityCurrent with
 * QualityMedium as the default, and tells registered observers when it changes. Observers register
 * with AddObserver and keep the returned node as their handle for RemoveObserver.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MusicRacer.Managers
{
    public static class QualityManager
    {
        private static LinkedList<IQualityObserver> observers = new LinkedList<IQualityObserver>();

        private static string _currQuality;

        public static string CurrQuality { get { return _currQuality; } }


        static QualityManager()
        {
            //объекты, зависящие от менеджера еще не созданы.
            _currQuality = PlayerPrefs.GetString("QualityCurrent", "QualityMedium");
        }
        
        
        /// <summary>
        /// Any string is accepted and saved; observers are then called in registration order.
        /// </summary>
        public static void SetQuality(string qualityName)
        {
            PlayerPrefs.SetString("QualityCurrent", qualityName);
            PlayerPrefs.Save();
            _currQuality = qualityName;
             
            UpdateSetters();
        }

        
        public static LinkedListNode<IQualityObserver> AddObserver(IQualityObserver obs)
        {
            return observers.AddLast(obs);
        }

        
        /// <summary>
        /// Returns false instead of throwing when the node is null or not in this list, for example
        /// after it was already removed.
        /// </summary>
        public static bool RemoveObserver(LinkedListNode<IQualityObserver> node)
        {
            try
            {
                observers.Remove(node);
            }
            catch (System.ArgumentNullException)
            {
                return false;
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// OnQualityChange handlers must not add or remove observers, since changing a LinkedList
        /// while foreach walks it makes the enumerator throw.
        /// </summary>
        static void UpdateSetters()
        {
            foreach (var observer in observers)
            {
                observer.OnQualityChange();
            }
        }
    }
}
