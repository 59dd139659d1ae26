/*
 * Instantiates the prefab picked by the inherited GetRandomElement and returns its EnvironmentSet
 * component.
 */
using UnityEngine;

[System.Serializable]
public class EnvironmentSetTable : WeightedGameObjectList
{
    public EnvironmentSet GetWeightedElement()
    {
        return Object.Instantiate(GetRandomElement()).GetComponent<EnvironmentSet>();
    }
}
