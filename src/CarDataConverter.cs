/*
 * Restores each car's purchase and selection state from PlayerPrefs. The key is the car's
 * UniqueName, and the stored string is passed through crypt.data.Decrypt and then parsed as JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using MusicRacer.PlayerInfo;

public class CarDataConverter{

    [System.Serializable]
    public class CarClass
    {
        public string UniqueName;
        public bool isPurchased;
        public bool isSelected;
    }

    public List<CarClass> avaibleCars = new List<CarClass>();


    public void Load()
    {
        for (int i = 0; i < avaibleCars.Count; i++)
        {
            // Cars without a stored key keep their list defaults. A stored entry replaces the
            // whole object, so UniqueName also comes from the stored JSON.
            if (PlayerPrefs.HasKey(avaibleCars[i].UniqueName))
            {
                avaibleCars[i] = JsonUtility.FromJson<CarClass>(crypt.data.Decrypt(PlayerPrefs.GetString(avaibleCars[i].UniqueName)));
            }
        }
    }

    public void Convert()
    {
    }

    private void EmptyCarsDataError()
    {
    }
}
