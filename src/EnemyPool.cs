/*
 * Holds the ship tables for one pool and hands out random picks: weighted draws for regular
 * enemies and treasure, unweighted draws for generators and wildcards, and two fixed container
 * ships. The constructor builds its own tables from the ones passed in, and the two listing
 * methods return fresh lists built from those tables.
 */
using System.Collections.Generic;

public class EnemyPool {
  //--Data----------------------------------------
  private WeightedList<ShipData> enemyTable;
  private List<ShipData> generatorTable;
  private List<ShipData> wildcardTable;
  private WeightedList<ShipData> treasureTable;
  private ShipData containerRare;
  private ShipData containerPower;

  private List<ShipData> shipBuffer = new List<ShipData>(64);
  //--Public Methods------------------------------
  public EnemyPool(WeightedList<ShipData> enemyTable, List<ShipData> generatorTable, List<ShipData> wildcardTable, WeightedList<ShipData> treasureTable, ShipData containerRare, ShipData containerPower) {
    this.enemyTable = new WeightedList<ShipData>(enemyTable);
    // The plain lists are copied, so later edits to the caller's lists do not change what this
    // pool draws from.
    this.generatorTable = new List<ShipData>(generatorTable);
    this.wildcardTable = new List<ShipData>(wildcardTable);
    this.treasureTable = new WeightedList<ShipData>(treasureTable);
    this.containerRare = containerRare;
    this.containerPower = containerPower;
  }

  public ShipData GetEnemy() {
    return enemyTable.GetRandomElement();
  }

  public ShipData GetWildcard() {
    return wildcardTable.GetRandomElement();
  }

  public ShipData GetGenerator() {
    return generatorTable.GetRandomElement();
  }

  public ShipData GetTreasure() {
    return treasureTable.GetRandomElement();
  }

  public ShipData ContainerRare { get { return containerRare; } }
  public ShipData ContainerPower { get { return containerPower; } }

  public List<ShipData> GetEnemies() {
    var res = new List<ShipData>();
    // Only the keys are collected, so the result lists each enemy ship without its weight.
    foreach (var entry in enemyTable.Elements) {
      res.Add(entry.Key);
    }
    return res;
  }

  public List<ShipData> GetWildcards() {
    var res = new List<ShipData>();
    foreach (var item in wildcardTable) {
      res.Add(item);
    }
    return res;
  }
}
