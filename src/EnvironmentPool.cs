/*
 * Asset holding an ordered list of environment sets and a separate debug list; Get picks a set
 * from the ordered list by level count.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu()]
public class EnvironmentPool : ScriptableObject
{
    [SerializeField]
    private List<EnvironmentSet> environments = new List<EnvironmentSet>();

    [SerializeField]
    private List<EnvironmentSet> debug = new List<EnvironmentSet>();

    /// <summary>
    /// Copies the lists into a new runtime instance, so adding or removing entries leaves the
    /// source asset's lists alone; both still refer to the same sets.
    /// </summary>
    public static EnvironmentPool Create(EnvironmentPool source)
    {
        var result = ScriptableObject.CreateInstance<EnvironmentPool>();
        result.environments = new List<EnvironmentSet>(source.environments);
        result.debug = new List<EnvironmentSet>(source.debug);

        return result;
    }

    /// <summary>
    /// Early levels take sets in order: with 3 sets, counts 0–2 return that entry and any count of
    /// 3 or more returns a random one. A negative count reaches the indexer and throws.
    /// </summary>
    public EnvironmentSet Get(int levelCount)
    {
        if (levelCount > this.environments.Count - 1)
            return this.environments.GetRandomElement();

        return this.environments[levelCount];
    }
}
