/*
 * Holds the player's progress as one PlayerData object and saves it locally. CurrData loads on
 * first read; SaveLocal writes its JSON, passed through Crypto.EncryptStringAES, to the path from
 * SaveFullPath or else to persistentDataPath, and LoadLocal reads the same places in the same
 * order. Coins are also stored separately in PlayerPrefs, and on load that copy overrides the
 * file's value. GetSerializedData and GetDeserializedData also give the format used for cloud
 * sync.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Text;
using Object = UnityEngine.Object;

namespace MusicRacer.PlayerInfo
{
    [System.Serializable]
    public class PlayerData
    {
        [System.Serializable]
        public class Dict_string : SerializableDictionary<string, string>
        {

        }

        /// <summary>
        /// Called by the coins setter on each assignment, including the one LoadLocal makes; the
        /// empty default avoids a null delegate.
        /// </summary>
        public System.Action<int> OnCoinsChanged = (a) => { };

        [SerializeField] int _coins;

        public int coins
        {
            get
            {
                return _coins;
            }
            set
            {
                _coins = value;
                OnCoinsChanged(value);
            }
        }

        public List<string> unlockedLevels = new List<string>();

        public List<string> unlockedCharacters = new List<string>();

        public Dict_string charactersInfo = new Dict_string();

        public Dict_string favTracks = new Dict_string();

        public long lastGiftDayTicks;

        public bool noAds;
    }

    public static class PlayerStorage
    {
        static PlayerData _currData;

        public static PlayerData CurrData
        {
            get
            {
                // The first read triggers LoadLocal; the setter replaces the object without saving
                // it.
                if (_currData == null)
                    LoadLocal();

                return _currData;
            }
            set
            {
                _currData = value;
            }
        }

        /// <summary>
        /// Resolves the save file via an Android plugin; calling it off Android throws, which
        /// SaveLocal and LoadLocal catch to fall back.
        /// </summary>
        public static string SaveFullPath
        {
            get
            {
                using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (AndroidJavaClass finder = new AndroidJavaClass("com.unityplugins.androidplugins.audiohelper.AudioFinder"))
                        {
                            return finder.CallStatic<string>("getInternalDataPath", activity) + "/playerData.data";
                        }
                    }
                }
            }
        }

        public static string GetSerializedData()
        {
            // GetDeserializedData undoes these steps in reverse order and must use the same key.
            return Crypto.EncryptStringAES(JsonUtility.ToJson(CurrData), "ENCRYPTION_KEY_PLACEHOLDER");
        }

        public static PlayerData GetDeserializedData(string str)
        {
            return JsonUtility.FromJson<PlayerData>(Crypto.DecryptStringAES(str, "ENCRYPTION_KEY_PLACEHOLDER"));
        }

        public static void SaveLocal()
        {
            try
            {
                File.WriteAllText(SaveFullPath, GetSerializedData());
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                try
                {
                    // Falls back to the persistent data path, which LoadLocal reads then.
                    File.WriteAllText(Application.persistentDataPath + "/playerData.data", GetSerializedData());
                }
                catch (Exception ef)
                {
                    Debug.LogError(ef);
                }
            }
            // Runs after both file attempts whether or not they succeeded.
            PlayerPrefs.SetString("coins", crypt.data.Encrypt(CurrData.coins + ""));
            PlayerPrefs.Save();
        }

        public static void LoadLocal()
        {
            string data = "";
            try
            {
                data = File.ReadAllText(SaveFullPath);
            }
            catch (Exception e)
            {
                Debug.Log(e);
                try
                {
                    data = File.ReadAllText(Application.persistentDataPath + "/playerData.data");
                }
                catch (Exception ef)
                {
                    Debug.Log(ef);
                    // With no readable file a fresh PlayerData is used, and data is set to null so
                    // the deserialize step is skipped.
                    _currData = new PlayerData();
                    data = null;
                }
            }

            if (data != null)
            {
                try
                {

                    _currData = GetDeserializedData(data);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    _currData = new PlayerData();
                }
            }

            try
            {
                // Coins from PlayerPrefs override the file's value, e.g. 100 in the file and 250
                // here give 250; any failure in this step sets coins to 0.
                CurrData.coins = int.Parse(crypt.data.Decrypt(PlayerPrefs.GetString("coins")));
            }
            catch
            {
                CurrData.coins = 0;
            }
        }
    }

}
