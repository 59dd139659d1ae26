/*
 * Keeps working copies of enemy, treasure and generator type lists and builds an EnemyPool for a
 * difficulty. GetPool(int) draws a small weighted set of enemy types near the difficulty, a
 * wildcard list from a wider level band, and a weighted set of treasure types. OnEnemyPoolSelected
 * records the chosen enemies so the next draw weights them down. Create copies the source lists
 * into new List instances, so edits do not reach the source asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class EnemyLibrary : ScriptableObject
{
    [SerializeField]
    ShipData containerRare;
    [SerializeField]
    ShipData containerPower;

    [SerializeField]
    List<ShipData> enemies = new List<ShipData>();
    [SerializeField]
    List<ShipData> prototypes = new List<ShipData>();
    [SerializeField]
    List<ShipData> generators = new List<ShipData>();
    [SerializeField]
    List<ShipData> treasure = new List<ShipData>();
    [SerializeField]
    List<ShipData> hazards = new List<ShipData>();
    [SerializeField]
    List<ShipData> debug = new List<ShipData>();

    /// <summary>
    /// Enemy types from the last selected pool. The private GetPool quarters their weight so
    /// consecutive pools tend to differ.
    /// </summary>
    List<ShipData> lastEnemyPool = new List<ShipData>();

    public static EnemyLibrary Create(EnemyLibrary source)
    {
        var obj = CreateInstance<EnemyLibrary>();
        obj.Load(source);
        return obj;
    }

    void Load(EnemyLibrary source)
    {
        enemies = new List<ShipData>(source.enemies);
        prototypes = new List<ShipData>(source.prototypes);
        generators = new List<ShipData>(source.generators);
        treasure = new List<ShipData>(source.treasure);
        containerRare = source.containerRare;
        containerPower = source.containerPower;
        debug = new List<ShipData>(source.debug);
    }

    /// <summary>
    /// A static scratch list shared by every instance. Each pool builder clears it first, so its
    /// contents only hold within one call.
    /// </summary>
    private static WeightedList<ShipData> table = new WeightedList<ShipData>();

    WeightedList<ShipData> GetPool(List<ShipData> ships, int difficulty)
    {
        table.Clear();

        // Levels within min(difficulty, 4) of the difficulty pass. Difficulty 2 allows levels 0 to
        // 4, difficulty 7 allows 3 to 11, and difficulty 0 allows only level 0.
        int clamp = Mathf.Min(difficulty, 4);

        foreach (ShipData sd in ships)
        {
            if (Mathf.Abs(sd.level - difficulty) <= clamp)
            {
                // The weight is 1 / (1 + level gap), so level 5 at difficulty 3 gets 1/3, and 1/12
                // if it was in the last pool.
                float weight = GetWeight(sd, difficulty);

                if (lastEnemyPool.Contains(sd))
                {
                    weight *= 0.25f;
                }

                table.AddItem(sd, weight);
            }
        }

        if (table.Count == 0)
        {
            // If no type falls inside the window, every type is added instead.
            foreach (ShipData sd in ships)
            {
                float weight = GetWeight(sd, difficulty);

                if (lastEnemyPool.Contains(sd))
                {
                    weight *= 0.25f;
                }

                table.AddItem(sd, weight);
            }
        }

        // Unity's integer Range excludes its maximum, so this picks 1 to 3 types, capped by the
        // number available. Zero happens only for an empty list.
        int count = UnityEngine.Random.Range(1, 4);
        count = Mathf.Min(table.Count, count);

        if (count == 0)
        {
            Debug.LogError("Zero ship types");
            return null;
        }

        var poolTable = new WeightedList<ShipData>();

        for (int i = 0; i < count; i++)
        {
            var sd = table.GetRandomElement();
            // Removing each pick draws without replacement. The new weight is 1 for types at or
            // below the difficulty, and distance falloff for harder ones. The repeat penalty does
            // not carry over into poolTable.
            table.RemoveItem(sd);
            float weight = sd.level <= difficulty ? 1 : GetWeight(sd, difficulty);
            weight *= RndHelper.Mod(0.5f);
            poolTable.AddItem(sd, weight);
        }

        return poolTable;
    }

    float GetWeight(ShipData sd, int difficulty)
    {
        return 1f / (1 + Mathf.Abs(sd.level - difficulty));
    }

    WeightedList<ShipData> GetTreasurePool(List<ShipData> treasure, int difficulty)
    {
        table.Clear();

        // Only an upper bound applies: level may exceed difficulty by at most min(difficulty + 1,
        // 5). Difficulty 2 allows up to level 5, and any lower level passes.
        int clamp = Mathf.Min(difficulty + 1, 5);

        foreach (ShipData sd in treasure)
        {
            if (sd.level - difficulty <= clamp)
            {
                float weight = GetWeight(sd, difficulty);

                table.AddItem(sd, weight);
            }
        }

        // Picks 3 to 5 treasure types, fewer if fewer qualify.
        int count = UnityEngine.Random.Range(3, 6);
        count = Mathf.Min(table.Count, count);

        if (count == 0)
        {
            Debug.LogError("Zero treasure types");
            return null;
        }

        var poolTable = new WeightedList<ShipData>();

        for (int i = 0; i < count; i++)
        {
            var sd = table.GetRandomElement();
            table.RemoveItem(sd);
            float weight = sd.level <= difficulty ? 1 : GetWeight(sd, difficulty);


            // A per-type spawn weight scales the pick only when it is positive.
            if (sd.spawnParams.weight > 0)
            {
                weight *= sd.spawnParams.weight;
            }

            weight *= RndHelper.Mod(0.5f);
            poolTable.AddItem(sd, weight);
        }

        return poolTable;
    }

    List<ShipData> GetWildcardPool(int difficulty, WeightedList<ShipData> enemyPool)
    {
        var wildcards = new List<ShipData>();

        foreach (ShipData sd in enemies)
        {
            // The band runs from difficulty - 2 to difficulty + 4. GetPool(int) passes difficulty
            // + 1, so difficulty 3 gives levels 2 to 8.
            if (sd.level >= difficulty - 2 && sd.level <= difficulty + 4)
            {
                wildcards.Add(sd);
            }
        }

        if (wildcards.Count == 0)
        {
            foreach (ShipData sd in enemies)
            {
                // If the band is empty, every enemy of level 5 or above is used instead.
                if (sd.level >= 5)
                {
                    wildcards.Add(sd);
                }
            }
        }

        return wildcards;
    }

    public void OnEnemyPoolSelected(EnemyPool enemyPool)
    {
        lastEnemyPool = enemyPool.GetEnemies();
    }

    public EnemyPool GetPool(int difficulty)
    {
        // Both private builders reuse the shared table, and each one's result is copied into its
        // own poolTable before the next call clears it.
        var enemyPool = GetPool(enemies, difficulty);
        var wildcardPool = GetWildcardPool(difficulty + 1, enemyPool);
        var treasurePool = GetTreasurePool(treasure, difficulty);
        return new EnemyPool(enemyPool, generators, wildcardPool, treasurePool, containerRare, containerPower);
    }
}
