/*
 * Shows one object from prefabList and hides the rest, picked with seedRandom so that the same
 * seed gives the same choice. Randomize acts once, and seedRandom must be set before it is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnRandomObjects : MonoBehaviour
{
    public List<GameObject> prefabList = new List<GameObject>();
    bool randomised;

    [HideInInspector]
    public System.Random seedRandom;

    void Awake()
    {
    }

    public void Randomize()
    {
        if (!randomised)
        {
            foreach (var g in prefabList)
            {
                if (g == null)
                {
                    continue;
                }

                g.SetActive(false);
            }

            var chosenIndex = seedRandom.Next(0, prefabList.Count);
            // A null pick leaves every entry hidden.
            if (prefabList[chosenIndex] != null)
            {
                prefabList[chosenIndex].SetActive(true);
            }
            randomised = true;
        }
    }
}
