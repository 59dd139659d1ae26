/*
 * Tracks one run of play: the constructor fixes length, mode and seed, and Start registers the
 * session with SteamStats and takes each player's pilot out of gameData.Pilots. Each level step
 * goes GetLevelOptions, then LevelSelected, then LevelCompleted or LevelFailed. GetLevelOptions
 * builds options for index LevelCount + 1, so it must run before LevelSelected raises LevelCount.
 * LevelFailed and LevelCompleted use the trackerLevel that LevelSelected creates, so a level has
 * to be selected first. Difficulty rises only on completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

public class Session
{
    public enum Modes { Global, Daily, Weekly }

    private GameData gameData;

    /// <summary>
    /// Starts at 1 and goes up by one for each LevelCompleted call; a failure leaves it unchanged.
    /// </summary>
    public int Difficulty { get; private set; }
    public int LevelCount { get; private set; }
    public int Length { get; private set; }
    public Modes Mode { get; private set; }
    public int Seed { get; private set; }
    public List<TALSALIX.Player> Players { get; private set; }
    /// <summary>
    /// Static, so it counts Start calls across all sessions, not within this one.
    /// </summary>
    public static int ID { get; private set; }
    /// <summary>
    /// Static; holds LevelCount as it was just before the latest LevelSelected raised it.
    /// </summary>
    public static int LastLevelCount { get; private set; }
    /// <summary>
    /// With Length 10 this stays true through the tenth selected level and turns false once the
    /// eleventh is selected.
    /// </summary>
    public bool IsScoringActive { get { return LevelCount <= Length; } }
    public GameData GetGameData { get { return new GameData(gameData); } }

    public Session(int length, Modes mode, GameData gameData, List<TALSALIX.Player> players)
    {
        Length = length;
        Mode = mode;
        Difficulty = 1;
        this.gameData = gameData;
        // The list is copied, so later adding or removing players in the caller's list does not
        // change this session's roster.
        Players = new List<TALSALIX.Player>(players);

        // Global takes the tick count, so each run differs; Daily and Weekly take a value shared
        // by everyone for that day or week.
        switch (mode)
        {
            case Modes.Global: Seed = Environment.TickCount; break;
            case Modes.Daily: Seed = SteamHelper.Day; break;
            case Modes.Weekly: Seed = SteamHelper.Week; break;
        }
    }

    public void Start()
    {
        ID++;
        
        var stats = Singleton<SteamStats>.Instance;
        stats.Session = this;

        AnalyticsHelper.ReportGameStart(this);

        // Same pool GetLevelOptions draws rivals from.
        foreach (var player in Players)
        {
            gameData.Pilots.RemovePilot(player.PilotData);
        }

        // Daily only; the score goes to GameManager's first player, not to an entry of this
        // session's Players.
        if (Mode == Modes.Daily)
        {
            Singleton<SteamStats>.Instance.SubmitBogusScore(Singleton<GameManager>.Instance.Players[0], Modes.Daily);
        }      
    }

    public void LevelSelected(Level level)
    {
        // Saved before the increment below.
        LastLevelCount = LevelCount;
        LevelCount++;
        gameData.CommonLevels.OnLocationSelected(level.location);
        gameData.EnemyLibrary.OnEnemyPoolSelected(level.enemyPool);

        // The chosen rivals leave gameData.Pilots, so later levels cannot draw them again.
        foreach (PilotData rivalPilot in level.rivals)
        {
            gameData.Pilots.RemovePilot(rivalPilot);
        }

        foreach (var player in Players)
        {
            // An old level tracker is destroyed before a new one is made, so each player has a
            // single level tracker at a time.
            if (player.trackerLevel) GameObject.Destroy(player.trackerLevel.gameObject);
            player.trackerLevel = Tracker.Create(player.ShipID, player, this, false, false);

            level.AddDroppedPickup(player.Ship.Primary.WeaponData); 
            level.AddDroppedPickup(player.Ship.Secondary.WeaponData); 
            level.AddDroppedPickup(player.Ship.Drone.DroneData);
            level.AddDroppedPickup(player.Ship.Drive);

            // Purchases pass through an as WeaponData cast, so only WeaponData instances arrive
            // non-null.
            Action<PickupData> filter = (pickup) =>
            {
                level.AddDroppedPickup(pickup as WeaponData);
            };
            player.Ship.GetPurchases(filter);
        }

        // Notify Trackers
        foreach (TALSALIX.Player player in Players)
        {
            player.trackerLevel.OnLevelStarted(level);
            player.trackerSession.OnLevelStarted(level);
        }

        Debug.Log(level.location.name + " " + Difficulty + " Selected");
    }

    public void LevelFailed(Level level)
    {
        foreach (TALSALIX.Player player in Players)
        {
            player.trackerLevel.OnLevelFailed(level);
            player.trackerSession.OnLevelFailed(level);
        }
    }

    public void LevelCompleted(Level level)
    {
        foreach (TALSALIX.Player player in Players)
        {
            player.trackerLevel.OnLevelCompleted(level);
            player.trackerSession.OnLevelCompleted(level);
        }

        Debug.Log(level.location.name + " " + Difficulty + " Completed");

        // Raised after the log, so the log shows the difficulty the level was played at.
        Difficulty++;
    }

    public List<Level> GetLevelOptions()
    {
        // Three options; count also enters the seed formula below.
        int count = 3;

        Level.Types type = Level.Types.Common;
        // With Length 10: next index 10 is Final, indices 3, 6 and 9 are Elite, the rest Common.
        // Final wins over the multiple-of-3 rule.
        if (LevelCount + 1 == Length)
        {
            type = Level.Types.Final;
        }
        else
        {
            type = ((LevelCount + 1) % 3 == 0) ? Level.Types.Elite : Level.Types.Common;
        }
                    
        // Anything not Common, Final included, draws from EliteLevels.
        List<Location> locations = type == Level.Types.Common ? gameData.CommonLevels.Get(count, Difficulty) : gameData.EliteLevels.Get(count, Difficulty);

        List<Level> levels = new List<Level>();

        for (int i = 0; i < count; ++i)
        {
            Level level = new Level();

            level.index = LevelCount + 1;          
            level.location = locations[i];
            // Hidden only when the location is harder than the current Difficulty, and then with a
            // 35% chance.
            level.isHidden = level.location.difficulty > Difficulty && RndHelper.Bool(0.35f);
            level.type = type;
            level.environment = gameData.EnvironmentPool.Get(LevelCount);
            level.combatMusic = level.type == Level.Types.Common ? gameData.CommonMusic : gameData.EliteMusic;
            level.peaceMusic = gameData.AmbientMusic;
            // Each option's seed comes from the session's seed, so Daily and Weekly runs, seeded
            // per day or week, get the same layouts for everyone.
            level.seed = Seed + level.index * count + i;

            // Procedurally generate.
            Singleton<LevelGenerator>.Instance.GenerateMapLevel(level);

            // Difficulty 5 gives rivalLevel RoundToInt(2.75) = 3 and weaponLevel RoundToInt(1.75)
            // = 2.
            level.rivalLevel = Mathf.RoundToInt(Difficulty * 0.55f);
            level.weaponLevel = Mathf.RoundToInt(Difficulty * 0.35f);
            if (type == Level.Types.Final)
            {
                level.spawnSuperBoss = true;
            }

            // share runs from 0 toward 1 over the session; density climbs from 0.2 toward 0.25.
            // LevelCount 5, Length 10: 0.2 + 0.75 × 0.05 = 0.2375, times 1.15 for Elite.
            float share = MathHelper.FDiv(LevelCount, Length);
            level.enemyDensity = 0.2f + (2f * share - Mathf.Pow(share, 2f)) * 0.05f;

            switch (level.type)
            {
                case Level.Types.Common:                    
                    level.enemyDensity *= 1f;
                    level.eliteDensity = 1f;
                    level.treasureDensity = 1f;
                    level.difficulty = Difficulty;
                    break;

                case Level.Types.Elite:                   
                    level.enemyDensity *= 1.15f;
                    level.eliteDensity = 2.5f;                 
                    level.treasureDensity = 1.25f;
                    level.difficulty = Difficulty + 1;
                    break;

                case Level.Types.Final:                    
                    level.enemyDensity *= 1.5f;
                    level.eliteDensity = 1f * 4.5f;
                    level.treasureDensity = 1f * 5f;
                    level.difficulty = (int)(Difficulty + 4f);
                    break;
            }

            // The pool is picked by level.difficulty, so the +1 and +4 offsets above also select
            // tougher enemies.
            level.enemyPool = gameData.EnemyLibrary.GetPool(level.difficulty);
            level.shipPool = ShipPool.Create(gameData.Ships);

            if (level.type == Level.Types.Final)
            {
                // Integer Random.Range excludes the max: Final gets 12 to 17. Otherwise LevelCount
                // 0 gives exactly 1, LevelCount 4 gives 5 to 9.
                level.eliteCount = UnityEngine.Random.Range(12, 18);
            }
            else
            {
                level.eliteCount = UnityEngine.Random.Range(LevelCount + 1, LevelCount * 2 + 2);
            }            

            // Final gets 8. Otherwise 0 at LevelCount 0; RoundToInt rounds .5 to even, so
            // LevelCount 1 gives 1, 2 gives 2, 3 to 5 give 3, and 6 or more hit the cap of 4.
            int bossCount = 0;
            if (level.type == Level.Types.Final)
            {
                bossCount = 8;
            }
            else
            {
                if (LevelCount > 0)
                {
                    bossCount = Mathf.Min(1 + Mathf.RoundToInt(LevelCount / 2f), 4);
                }
            }
            if (bossCount > 0)
            {
                List<ShipData> pickups = level.enemyPool.GetWildcards();

                // Draws until enough wildcards with spawnParams.boss are in; a wildcard that is no
                // boss leaves the list, so a pool without bosses ends the draw. A null draw is
                // logged and then dereferenced.
                while (level.bosses.Count < bossCount && pickups.Count > 0)
                {
                    var boss = pickups.GetRandomElement();

                    if (!boss) Debug.LogError("Boss prefab is null");

                    // A boss stays in the list after being added, so one wildcard can fill several
                    // boss slots.
                    if (boss.spawnParams.boss)
                    {
                        level.bosses.Add(boss);
                    }
                    else
                    {
                        pickups.Remove(boss);
                    }
                }
            }

            // Final gets 3 or 4. Otherwise 0 to ceil(difficulty/3), capped at 3; difficulty 5
            // gives 0 to 2.
            int rivalCount = 0;
            if (level.type == Level.Types.Final)
            {
                rivalCount = UnityEngine.Random.Range(3, 5);
            }
            else
            {
                rivalCount = UnityEngine.Random.Range(0, Mathf.CeilToInt(level.difficulty / 3f) + 1);
                rivalCount = Mathf.Min(rivalCount, 3);
            }
            
            // No rivals without bosses.
            if (level.bosses.Count == 0) rivalCount = 0;

            if (rivalCount > 0)
            {
                List<PilotData> pickups = gameData.Pilots.GetPilots();
                // Capped by ship count and available pilots; removing each draw keeps a rival from
                // appearing twice in one option, though the three options can share rivals.
                rivalCount = Mathf.Min(rivalCount, gameData.Ships.Count, pickups.Count);

                while (level.rivals.Count < rivalCount && pickups.Count > 0)
                {
                    var rival = pickups.GetRandomElement();
                    pickups.Remove(rival);
                    level.rivals.Add(rival);
                }
            }

       
            // Mean enemy level plus level.difficulty gives difficultyValue, e.g. mean 2.4 and
            // difficulty 3 round to 5; Final options leave it unset here.
            float averageShipStrength = 0f;
            var enemies = level.enemyPool.GetEnemies();
            foreach (var enemy in enemies) averageShipStrength += enemy.level;                
            averageShipStrength = MathHelper.FDiv(averageShipStrength, enemies.Count);

            if (level.type != Level.Types.Final)
            {
                level.difficultyValue = Mathf.RoundToInt(averageShipStrength + level.difficulty);
            }


            // Each option gets its own PickupPool.
            level.pickupPool = new PickupPool(gameData.PickupLibrary);

            levels.Add(level);
        }

        return levels;
    }
}
