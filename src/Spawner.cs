using Pathfinding;
using Priority_Queue;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Places objectives, treasure, elites and static enemies once in Init, then each frame spends
/// SpawnBudget on waves and releases bosses and rivals; it stays disabled until InitialSpawns
/// finishes and disables itself again on completion.
/// </summary>
public class Spawner : MonoBehaviour
{
    /// <summary>
    /// Base seconds between budget-funded waves; UpdateWaves scales it by intensity and randomness.
    /// </summary>
    private const float waveDelay = 4.0f;
    /// <summary>
    /// Serves both as the minimum gap between boss or rival spawns and as the offset in the wave
    /// delay formula, so changing it moves both.
    /// </summary>
    private const float specialDelay = 2.0f;
    /// <summary>
    /// Spawn power each free spawn point gives a room in SpawnWave, and the base unit of what ships
    /// in the room cost against it.
    /// </summary>
    private const float spawnDensity = 0.5f;
    /// <summary>
    /// Cap per SpawnWave call, so a large budget is paid out over several waves rather than at
    /// once.
    /// </summary>
    private const int maxWaveSize = 6;
    private float spawnTimer;
    private float specialTimer;
    private int staticEnemyInitialCount;
    /// <summary>
    /// Bosses owed but not yet placed; UpdateElites raises it and UpdateBosses spends it one boss
    /// at a time.
    /// </summary>
    private int bossSpawnBuffer;
    private int rivalSpawnBuffer;
    /// <summary>
    /// Counts placed keys and generators; each OnObjectiveTriggered call lowers it, and completion
    /// needs it back at zero.
    /// </summary>
    private int objectiveCount;
    private EnemyPool enemyPool;
    private ShipPool shipPool;
    private PickupPool pickupPool;
    private Graph roomGraph;
    private int difficulty;
    private int rivalLevel;
    private int weaponLevel;
    private float enemyDensity;
    private float eliteDensity;
    private int eliteSpawnBuffer;
    private float treasureDensity;
    private List<ShipData> bossPool = new List<ShipData>();
    private int initialBossCount;
    private System.Action onCompletedCallback;
    private List<PilotData> rivalPool = new List<PilotData>();

    private List<Room> rooms = new List<Room>();
    /// <summary>
    /// Shared by GetSpawnRoom, GetPlayerRoom, GetBossRoom and InitialSpawns, so any caller that
    /// holds a result must finish with it before calling another of these.
    /// </summary>
    private List<Room> roomBuffer = new List<Room>(16);//Reused buffer to avoid continuously calling GC and allocating/deallocating memory
    private Dictionary<Room, List<SpawnPoint>> spawnPoints = new Dictionary<Room, List<SpawnPoint>>();
    private List<SpawnPoint> spawnPointBuffer = new List<SpawnPoint>(32);
    /// <summary>
    /// Treasure container IDs per room; dead ones are pruned in UpdateTreasure and each one pruned
    /// adds spawn budget.
    /// </summary>
    private Dictionary<Room, List<int>> treasureMap = new Dictionary<Room, List<int>>();
    private List<Vector3> treasureSpawnBuffer = new List<Vector3>(32);
    private List<int> treasureBuffer = new List<int>(32);
    private int initialTreasureCount;
    /// <summary>
    /// Enemies placed at level start; their dwindling count drives LevelProgress and they are never
    /// recreated.
    /// </summary>
    private List<int> staticEnemies = new List<int>(64);
    /// <summary>
    /// Enemies from death spawns and formations; completion waits for this list to empty.
    /// </summary>
    private List<int> triggeredEnemies = new List<int>(64);

    /// <summary>
    /// Per room, candidate static points ordered by priority 1/dist, so points far from portals and
    /// from earlier statics are dequeued first.
    /// </summary>
    private Dictionary<Room, SimplePriorityQueue<SpawnPoint>> staticMap = new Dictionary<Room, SimplePriorityQueue<SpawnPoint>>();
    /// <summary>
    /// Points already handed out by GetStaticPoint; UpdateStaticMap skips them and measures
    /// distance against them.
    /// </summary>
    private Dictionary<Room, List<SpawnPoint>> statics = new Dictionary<Room, List<SpawnPoint>>();
    private Dictionary<Room, SpawnPoint> teleportExits = new Dictionary<Room, SpawnPoint>();

    private List<BossInfo> bosses = new List<BossInfo>(16);
    private List<int> elites = new List<int>(16);

    /// <summary>
    /// Tracks one live boss and the hull fraction at which it last triggered an escort wave.
    /// </summary>
    private class BossInfo
    {
        public int id = -1;
        public float lastSpawnHealthPercentage;
        /// <summary>
        /// Hull fraction the boss must lose since the last escort wave before the next one fires.
        /// </summary>
        public float spawnHealthThreshold;
        public BossInfo(int id, float spawnHealthThreshold)
        {
            this.id = id;
            lastSpawnHealthPercentage = 1.0f;
            this.spawnHealthThreshold = spawnHealthThreshold;
        }
    }

    private List<ShipData> formationPrefabs = new List<ShipData>();
    private List<ShipData> formationBuffer = new List<ShipData>(32);

    /// <summary>
    /// Number of enemies still owed to waves; each spawned wave enemy costs 1, and completion needs
    /// it at or below zero.
    /// </summary>
    public float SpawnBudget { get; private set; }

    /// <summary>
    /// Counts living occupants of spawn points on every read, so it costs a walk over all rooms
    /// each call.
    /// </summary>
    public int EnemyCount {
        get {
            int count = 0;
            foreach (KeyValuePair<Room, List<SpawnPoint>> kvp in spawnPoints)
            {
                foreach (SpawnPoint s in kvp.Value)
                {
                    if (s.IsAlive)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
    }

    public int TreasureCount {
        get {
            int count = 0;
            foreach (var kvp in treasureMap)
            {
                count += kvp.Value.Count;
            }
            return count;
        }
    }

    /// <summary>
    /// Average of remaining static enemy share and remaining treasure share, inverted: 0 at start,
    /// 1 when both are gone. With 20 of 40 statics and 5 of 10 treasures left it gives 1 - (0.5 +
    /// 0.5) * 0.5 = 0.5.
    /// </summary>
    private float LevelProgress {
        get {
            return 1.0f - (MathHelper.FDiv(staticEnemies.Count, staticEnemyInitialCount) +
            MathHelper.FDiv(TreasureCount, initialTreasureCount)) * 0.5f;
        }
    }

    /// <summary>
    /// Ramps up through three bands and then falls: progress 0.2 gives 0.1, 0.4 gives 0.4, 0.7
    /// gives 1.05, and 0.9 gives 0.1, so pressure peaks around three quarters through and eases at
    /// the end.
    /// </summary>
    private float LevelIntensity {
        get {
            if (LevelProgress <= 0.25f)
            {
                return LevelProgress * 0.5f;
            }
            else if (LevelProgress <= 0.5f)
            {
                return LevelProgress;
            }
            else if (LevelProgress <= 0.75)
            {
                return LevelProgress * 1.5f;
            }
            else
                return 1.0f - LevelProgress;
        }
    }

    /// <summary>
    /// Kept off until Init has run InitialSpawns, so Update never runs against empty maps.
    /// </summary>
    private void Awake()
    {
        enabled = false;
    }

    /// <summary>
    /// Order matters: spawn points must exist before static maps are built, and teleports and
    /// objectives consume static points from those maps.
    /// </summary>
    public void Init(Level level, System.Action onCompletedCallback)
    {
        //Unpack parameters
        rooms = level.rooms;
        enemyPool = level.enemyPool;
        pickupPool = level.pickupPool;
        roomGraph = level.roomGraph;
        difficulty = level.difficulty;
        rivalLevel = level.rivalLevel;
        weaponLevel = level.weaponLevel;
        enemyDensity = level.enemyDensity;
        eliteDensity = level.eliteDensity;
        eliteSpawnBuffer = level.eliteCount;
        treasureDensity = level.treasureDensity;
        bossPool = level.bosses;
        initialBossCount = level.bosses.Count;
        shipPool = level.shipPool;
        rivalPool = level.rivals;

        // Only prefabs flagged as formation members can later be picked as followers by
        // GetFormationPrefab.
        foreach (ShipData enemy in level.enemyPool.GetEnemies())
        {
            if (enemy.aiData.FormationMember)
            {
                formationPrefabs.Add(enemy);
            }
        }

        this.onCompletedCallback = onCompletedCallback;

        //Call methods
        CreateSpawnPoints(rooms);
        InitStaticMaps();
        CreateTeleports();
        InitialSpawns();
    }

    /// <summary>
    /// With 75% chance the trigger funds an immediate wave in the source room worth three times its
    /// spawn value; the objective counts as done either way.
    /// </summary>
    public void OnObjectiveTriggered(Room source)
    {
        if (RndHelper.Bool(0.75f))
        {
            SpawnBudget += source.layout.spawnValue * 3.0f;
            SpawnWave(source);
        }

        objectiveCount--;
    }

    private void CreateSpawnPoints(List<Room> rooms)
    {
        foreach (Room room in rooms)
        {
            List<SpawnPoint> pointList = new List<SpawnPoint>();
            foreach (Vector3 point in room.spawnPoints)
            {
                // Every point reports kills to OnEnemyKilled, which turns the kill value into
                // spawn budget.
                SpawnPoint spawnPoint = new SpawnPoint(point, OnEnemyKilled);
                pointList.Add(spawnPoint);
            }
            spawnPoints.Add(room, pointList);
            // Every room gets an entry, so treasureMap[r] lookups later never miss for a known
            // room.
            treasureMap.Add(room, new List<int>());
        }
    }

    private void InitialSpawns()
    {
        //Get initial treasure count
        int roomWithTreasure = 0;
        foreach (Room room in rooms)
        {
            if (room.layout.treasure)
            {
                roomWithTreasure++;
            }
        }

        //Forcefields
        foreach (Room room in rooms)
        {
            foreach (int forceID in room.layout.forcefieldUnlocks)
            {
                // Static points are preferred for objectives because they lie far from exits and
                // from other statics.
                SpawnPoint spawn_point = GetStaticPoint(room);
                if (spawn_point != null)
                {
                    // Padlocks are locked only when a point was found, so a room with no static
                    // point left leaves its lock group open.
                    SpawnGenerator(spawn_point, room, forceID);

                    objectiveCount++;
                    foreach (Forcefield forcefield in Composer.Level.forcefieldGroups[forceID])
                    {
                        forcefield.Padlock.Lock();
                    }
                }
            }
        }

        foreach (Room room in rooms)
        {
            //The exit barricades that need to be closed automatically if the player uses them
            foreach (Barricade barricade in room.barricades)
            {
                barricade.AddPathBlocker();
            }

            //Barricades
            foreach (int barricadeID in room.layout.barricadeKeys)
            {
                SpawnPoint spawn_point = GetStaticPoint(room);
                if (spawn_point != null)
                {
                    Pickup barricadeKeyLocal = Pickup.Create(Loot.Instance.keyBarricadePrefab, spawn_point.Point, null);
                    barricadeKeyLocal.Trigger.barricadeID = barricadeID;
                    barricadeKeyLocal.SetColor(Colors.Objective[barricadeID].Color);

                    objectiveCount++;
                    foreach (Barricade barricade in Composer.Level.barricadeGroups[barricadeID])
                    {
                        barricade.Padlock.Lock();
                    }
                }
            }

            //Doors
            foreach (int doorID in room.layout.doorKeys)
            {
                SpawnPoint spawn_point = GetStaticPoint(room);
                if (spawn_point != null)
                {
                    Pickup doorKeyLocal = Pickup.Create(Loot.Instance.keyDoorPrefab, spawn_point.Point, null);
                    doorKeyLocal.Trigger.doorID = doorID;
                    doorKeyLocal.SetColor(Colors.Objective[doorID].Color);

                    objectiveCount++;
                    foreach (Door d in Composer.Level.doorGroups[doorID])
                    {
                        d.Padlock.Lock();
                    }
                }
            }

            //Teleports
            foreach (int t in room.layout.teleportKeys)
            {
                SpawnPoint spawn_point = GetStaticPoint(room);
                if (spawn_point != null)
                {
                    Pickup key_tp = Pickup.Create(Loot.Instance.keyTeleportPrefab, spawn_point.Point, null);
                    key_tp.Trigger.teleportID = t;
                    key_tp.SetColor(Colors.Objective[t].Color);

                    objectiveCount++;
                    Composer.Level.teleports[t].Padlock.Lock();
                }
            }
        }

        //Ensure one treasure container has a heat shield
        roomBuffer.Clear();
        foreach (Room room in rooms)
        {
            if (room.layout.treasure)
            {
                roomBuffer.Add(room);
            }
        }

        if (roomBuffer.Count > 0)
        {
            Room tRoom1 = roomBuffer.GetRandomElement();
            SpawnTreasure(tRoom1, enemyPool.ContainerRare);
        }

        //Add two semi-random levelups to the shop
        for (int i = 0; i < 2; i++)
        {
            foreach (Room room in rooms)
            {
                if (room.layout.treasure)
                {
                    roomBuffer.Add(room);
                }
            }

            if (roomBuffer.Count > 0)
            {
                Room tRoom = roomBuffer.GetRandomElement();
                Ship container = SpawnTreasure(tRoom, enemyPool.ContainerPower);
                if (container) container.AddDrop(Loot.Instance.powerPrefab);
            }
        }

        //Add remaining treasure as evenly distributed as possible
        foreach (Room room in rooms)
        {
            if (room.layout.treasure)
            {
                // A level-wide total of 10 * treasureDensity split across treasure rooms; a
                // fractional share rounds up because the loop runs while i is below it, e.g.
                // density 1 over 3 rooms gives 3.33 and so 4 per room.
                float containerCount = 10.0f * treasureDensity / roomWithTreasure;
                for (int i = 0; i < containerCount; i++)
                {
                    SpawnTreasure(room, enemyPool.GetTreasure());
                }
            }
        }

        //Elites
        while (eliteSpawnBuffer > 0)
        {
            //Get all valid rooms
            roomBuffer.Clear();
            foreach (Room room in rooms)
            {
                if (room.Id != 0)
                {
                    if (room.layout.spawnValue > 0 || room.layout.spawnDensity > 0)
                    {
                        roomBuffer.Add(room);
                    }
                }
            }

            if (roomBuffer.Count == 0)
            {
                Debug.LogError("No valid elite spawn rooms");
                break;
            }

            SpawnPoint s = null;
            // Tries rooms in random order, dropping each one whose spawn points are all taken, and
            // stops at the first success.
            while (roomBuffer.Count > 0)
            {
                Room eliteRoom = roomBuffer.GetRandomElement();
                roomBuffer.Remove(eliteRoom);

                s = GetSpawnPoint(eliteRoom);
                if (s != null)
                {
                    int eliteID = SpawnEnemy(s, eliteRoom.layout.spawnValue, false, true);

                    //Always keep track of these since they are considered "static enemies"
                    //That means the spawner will never try to recreate these
                    staticEnemies.Add(eliteID);
                    elites.Add(eliteID);

                    eliteSpawnBuffer--;

                    //Rogue AI enemies roam around in pairs
                    if (RndHelper.Bool(0.3f))
                    {
                        SpawnFormation(eliteID, false);
                    }

                    break;
                }
            }

            // If no room had a free point, further passes cannot succeed, so the outer loop ends.
            if (s == null)
            {
                break;
            }
        }

        //Add static enemies till nothing more can be added
        foreach (Room room in rooms)
        {
            if (room.Id == 0)
            {
                continue;
            }

            float spawnDensity = room.layout.spawnDensity;
            float spawnValue = room.layout.spawnValue;

            // Fill is the point count scaled by room and level density with ±25% jitter, e.g. 10
            // points * 0.5 * 1.0 gives about 5 enemies.
            int enemysToSpawn = Mathf.RoundToInt(spawnPoints[room].Count * spawnDensity * enemyDensity * RndHelper.Mod(0.25f));
            for (int i = 0; i < enemysToSpawn; i++)
            {
                SpawnPoint s = GetSpawnPoint(room);
                if (s != null)
                {
                    int id = SpawnEnemy(s, spawnValue, false);
                    staticEnemies.Add(id);

                    //Rogue AI enemies roam around in pairs
                    if (RndHelper.Bool(0.08f))
                    {
                        SpawnFormation(id, false);
                    }
                }
                else
                {
                    break;
                }
            }
        }

        // Taken after elites and formations so LevelProgress measures against every static enemy.
        staticEnemyInitialCount = staticEnemies.Count;

        enabled = true;
    }

    private void Update()
    {
        if (GameManager.IsPaused)
        {
            return;
        }

        UpdateEnemies();
        UpdateWaves();
        UpdateElites();
        UpdateBosses();
        UpdateRivals();
        UpdateCompletion();
        UpdateTreasure();
    }

    private void UpdateWaves()
    {
        if (SpawnBudget <= 0)
        {
            return;
        }

        spawnTimer -= Time.deltaTime;
        if (spawnTimer <= 0)
        {
            SpawnWave();
            // Higher intensity shortens the gap: intensity 0 gives about 4 * 2 = 8 s and intensity
            // 1 about 4 s, each ±25%.
            spawnTimer = waveDelay * (specialDelay - LevelIntensity) * RndHelper.Mod(0.25f);
        }
    }

    private void UpdateCompletion()
    {
        // The level counts as cleared only when no enemy, treasure, budget, pending boss or rival
        // and objective is left.
        if (EnemyCount == 0 && TreasureCount == 0 &&
            SpawnBudget <= 0 && triggeredEnemies.Count == 0 &&
            bossPool.Count == 0 && rivalPool.Count == 0 &&
            bossSpawnBuffer == 0 && rivalSpawnBuffer == 0 && objectiveCount == 0)
        {
            Complete();
            return;
        }
    }

    private void Complete()
    {
        enabled = false;
        onCompletedCallback();
    }

    private void UpdateEnemies()
    {
        foreach (KeyValuePair<Room, List<SpawnPoint>> kvp in spawnPoints)
        {
            foreach (SpawnPoint s in kvp.Value)
            {
                s.Update();
            }
        }

        //Cleanup dead enemies
        for (int i = staticEnemies.Count - 1; i >= 0; i--)
        {
            Ship e = Entity.Get(staticEnemies[i]) as Ship;
            if (!e || e.State == Ship.StateTypes.Dead)
            {
                staticEnemies.RemoveAt(i);
            }
        }

        for (int i = triggeredEnemies.Count - 1; i >= 0; i--)
        {
            Ship e = Entity.Get(triggeredEnemies[i]) as Ship;
            if (!e || e.State == Ship.StateTypes.Dead)
            {
                triggeredEnemies.RemoveAt(i);
            }
        }
    }

    private void AddSpawnBudget(float value)
    {
        // Kills are worth more at high intensity: a value of 2 adds 1 at intensity 0 and 3 at
        // intensity 1.
        SpawnBudget += value * (0.5f + LevelIntensity);
    }

    private void OnEnemyKilled(float value)
    {
        AddSpawnBudget(value);
    }

    private void OnDeathSpawns(OnDeathSpawnParams onDeathSpawnParams, Vector3 deathPos)
    {
        if (onDeathSpawnParams.count > 0)
        {
            // Upper bound of Random.Range for ints is exclusive, so this picks 0 to count
            // inclusive.
            int count = UnityEngine.Random.Range(0, onDeathSpawnParams.count + 1);
            for (int i = 0; i < count; i++)
            {
                Vector3 pos = deathPos + UnityEngine.Random.insideUnitSphere * onDeathSpawnParams.prefab.modelData.collisionRadius;
                Ship s = Ship.Create(onDeathSpawnParams.prefab, pos, Quaternion.identity,
                    Composer.EnemyTeam, null, null, ShipClasses.Ignore);

                // Tracked so the level cannot complete while these children are alive.
                triggeredEnemies.Add(s.ID);
            }
        }
    }

    private void InitStaticMaps()
    {
        foreach (Room room in rooms)
        {
            SimplePriorityQueue<SpawnPoint> queue = new SimplePriorityQueue<SpawnPoint>();
            staticMap[room] = queue;
            statics[room] = new List<SpawnPoint>();
            UpdateStaticMap(room);
        }
    }

    /// <summary>
    /// Scores each unused static-tagged point by path length to every portal and to every already
    /// chosen static, so objectives spread out. Paths are computed synchronously, so this stalls
    /// the frame for large rooms.
    /// </summary>
    private void UpdateStaticMap(Room r)
    {
        GameObject seekerObject = new GameObject("Seeker");
        Seeker seeker = seekerObject.AddComponent<Seeker>();
        // Lets the seeker path through areas tagged for static checks and spawning only, which
        // normal agents may not be allowed to use.
        seeker.traversableTags |= (1 << (int)UNavmesh.Tags.StaticChecked);
        seeker.traversableTags |= (1 << (int)UNavmesh.Tags.SpawnOnly);

        // Rebuilt from scratch because adding one static changes every other point's distance sum.
        staticMap[r].Clear();

        foreach (SpawnPoint s in spawnPoints[r])
        {
            if (statics[r].Contains(s))
            {
                continue;
            }

            //Get tag
            GridGraph tagGraph = AstarData.active.data.gridGraph;
            GraphNode tagNode = tagGraph.GetNearest(s.Point).node;

            if (tagNode.Tag == (uint)UNavmesh.Tags.StaticChecked)
            {
                float dist = 0.0f;

                //Exit
                foreach (RPortal p in r.portals)
                {
                    Path p_exit = seeker.StartPath(s.Point, p.transform.position);
                    AstarPath.BlockUntilCalculated(p_exit);
                    dist += p_exit.GetTotalLength();
                }

                //Statics
                foreach (SpawnPoint s_other in statics[r])
                {
                    Path p_static = seeker.StartPath(s.Point, s_other.Point);
                    AstarPath.BlockUntilCalculated(p_static);
                    dist += p_static.GetTotalLength();
                }

                //Check if this is a dead end
                int connectionCount = 0;
                tagNode.GetConnections(c => connectionCount++);
                // A single grid connection marks a dead end; these are strongly preferred as
                // hiding spots.
                if (connectionCount == 1)//Dead end
                {
                    dist *= 5.0f;
                }
                else if (connectionCount == 2)//Corner
                {
                    Vector3 pos = (Vector3)tagNode.position;
                    Vector3 to1 = Vector3.zero;
                    Vector3 to2 = Vector3.zero;

                    int index = 0;
                    tagNode.GetConnections(c =>
                    {
                        if (index == 0)
                        {
                            to1 = (((Vector3)c.position) - pos).normalized;
                        }
                        if (index == 1)
                        {
                            to2 = (((Vector3)c.position) - pos).normalized;
                        }

                        index++;
                    });

                    // Perpendicular neighbour directions mark a corner; only an exact zero dot
                    // product counts.
                    if (Vector3.Dot(to1, to2) == 0)
                    {
                        dist *= 3.0f;
                    }
                }

                //Queue
                staticMap[r].Enqueue(s, 1f / dist);
            }
        }

        Destroy(seeker.gameObject);
    }

    private void CreateTeleports()
    {
        foreach (Room room in rooms)
        {
            foreach (int tRoomID in room.layout.teleports)
            {
                // The portal and its exit each take a static point, and both are removed from
                // normal spawning so nothing spawns on a teleport.
                SpawnPoint tp1 = GetStaticPoint(room);
                Portal tp = Instantiate(SharedAssets.Instance.fx.portal, tp1.Point, Quaternion.identity, room.transform);

                SpawnPoint tp2 = GetStaticPoint(rooms[tRoomID]);
                Composer.Level.teleports.Add(tp);

                // Colour comes from the teleport's index in the level list, which keys and locks
                // also use as their ID.
                Color tpColor = Colors.Objective[Composer.Level.teleports.IndexOf(tp)].Color;
                tp.Init(tp2.Point, tpColor);

                room.teleports.Add(tRoomID, tp);

                spawnPoints[room].Remove(tp1);
                spawnPoints[rooms[tRoomID]].Remove(tp2);
            }
        }
    }

    /// <summary>
    /// Usually the player's own room; when that room has a single connection the neighbour may also
    /// be chosen if it is reachable from it or has a lower ID.
    /// </summary>
    private Room GetSpawnRoom()
    {
        Room playerRoom = GetPlayerRoom();
        if (!playerRoom)
        {
            return null;
        }

        //Possibility to spawn in neighbours room only if its a dead end
        roomBuffer.Clear();
        roomBuffer.Add(playerRoom);
        // playerRoom.connections is enumerated after roomBuffer was refilled by GetPlayerRoom, so
        // the buffer here holds only rooms added below.
        if (playerRoom.connections.Count == 1)
        {
            foreach (var item in playerRoom.connections)
            {
                if (item.Value.To.Id < playerRoom.Id || item.Value.To.IsReachable(playerRoom))
                {
                    roomBuffer.Add(item.Key);
                }
            }
        }

        return roomBuffer.GetRandomElement();
    }

    private Room GetPlayerRoom()
    {
        roomBuffer.Clear();
        foreach (Room r in rooms)
        {
            if (r.ContainsPlayer)
            {
                roomBuffer.Add(r);
            }
        }

        if (roomBuffer.Count > 0)
        {
            return roomBuffer.GetRandomElement();
        }

        return null;
    }

    /// <summary>
    /// Candidates are the player's rooms plus undiscovered or dead-end neighbours reachable from
    /// them, so bosses tend to arrive from ahead.
    /// </summary>
    private Room GetBossRoom()
    {
        roomBuffer.Clear();
        //Find rooms that is vizted or a dead end
        foreach (Room r in rooms)
        {
            if (r.ContainsPlayer)
            {
                roomBuffer.Add(r);
                foreach (var item in r.connections)
                {
                    if (!item.Key.IsDiscovered || r.connections.Count == 1)//New room | Dead end
                    {
                        if (item.Value.To.Id < r.Id || item.Value.To.IsReachable(r))
                        {
                            roomBuffer.Add(item.Key);
                        }
                    }
                }
            }
        }

        if (roomBuffer.Count > 0)
        {
            return roomBuffer.GetRandomElement();
        }

        return null;
    }

    private void SpawnWave(Room overrideRoom = null)
    {
        int enemies_spawned = 0;

        // Each iteration picks a room anew unless one is forced, and stops on the first room that
        // is full, missing or without a free point.
        while (SpawnBudget > 0 && enemies_spawned < maxWaveSize)
        {
            //Get a valid random player room
            Room r = !overrideRoom ? GetSpawnRoom() : overrideRoom;

            if (r)
            {
                //Calculate room spawn power
                float roomSpawnPower = spawnPoints[r].Count * spawnDensity;

                //Limit max power that can come from single room
                roomSpawnPower = Mathf.Min(roomSpawnPower, 20);

                //Go through enemies in room and decrease room spawn power
                foreach (Entity e in r.LocalEntities)
                {
                    Ship ship = e as Ship;
                    if (ship)
                    {
                        float expense = 0.0f;
                        if (ship.ShipClass == ShipClasses.Structure)
                        {
                            expense += spawnDensity;
                        }
                        else if (ship.ShipClass == ShipClasses.Rival)
                        {
                            expense += spawnDensity * 8.0f;
                        }
                        else
                        {
                            expense += Mathf.Pow(ship.CollisionRadius, 2.75f);
                        }

                        // Every ship costs at least 1.5 times the density.
                        expense = Mathf.Max(expense, spawnDensity * 1.5f);
                        roomSpawnPower -= expense;
                    }
                }

                if (roomSpawnPower <= 0)
                {
                    break;
                }

                SpawnPoint s = GetSpawnPoint(r);
                if (s != null)
                {
                    // Wave enemies pass value 0, so killing them adds no further budget.
                    int enemyID = SpawnEnemy(s, 0.0f, true);
                    SpawnBudget -= 1.0f;
                    enemies_spawned++;

                    //Rogue AI enemies roam around in pairs
                    if (RndHelper.Bool(0.05f))
                    {
                        SpawnFormation(enemyID, true);
                    }
                }
                else
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// The pool always supplies a prefab, which the override then replaces; elite ships get elite
    /// colours and SetElite before power is set.
    /// </summary>
    private int SpawnEnemy(SpawnPoint s, float value, bool teleport, bool elite = false, ShipData prefabOverride = null)
    {
        //Ship creation
        ShipData prefab = enemyPool.GetEnemy();
        if (prefabOverride)
        {
            prefab = prefabOverride;
        }

        Ship ship = null;
        if (elite)
        {
            ship = Ship.Create(prefab, Vector3.zero, Quaternion.identity, Composer.EnemyTeam, Colors.EnemyElite, null, ShipClasses.Ignore);
            ship.SetElite();
            ship.Power = Ship.GetEnemyPower(ship.Level, difficulty);
        }
        else
        {
            ship = Ship.Create(prefab, Vector3.zero, Quaternion.identity, Composer.EnemyTeam, null, null, ShipClasses.Ignore);
            ship.Power = Ship.GetEnemyPower(ship.Level, difficulty);
        }

        //Orbitors
        Loot.Instance.AddOrbitors(ship);

        //Drone
        Loot.Instance.AddDrone(ship);

        //Spawn
        ship.onDeathSpawns = OnDeathSpawns;
        s.Spawn(ship, value, teleport);

        return ship.ID;
    }

    /// <summary>
    /// Super bosses use twice the weapon level; primary and secondary each take the alternate tech
    /// 25% of the time when the prefab has one.
    /// </summary>
    private int SpawnBoss(SpawnPoint s, ShipData prefab, bool super = false)
    {
        ShipColors colors = !super ? Colors.EnemyExperimental : Colors.EnemySuperBoss;
        Ship ship = Ship.Create(prefab, Vector3.zero, Quaternion.identity, Composer.EnemyTeam, colors, null, ShipClasses.Ignore);

        //Weapons
        int level = weaponLevel;
        if (super)
        {
            level *= 2;
        }

        WeaponData prim = null;
        if (prefab.altPrimary && RndHelper.Bool(0.25f))
        {
            prim = pickupPool.GetWeightedWeapon(WeaponClass.Primary, (TechTypes)prefab.altPrimary.techType, level);
        }
        else if (prefab.primary)
        {
            prim = pickupPool.GetWeightedWeapon(WeaponClass.Primary, (TechTypes)prefab.primary.techType, level);
        }
        else
        {
            prim = pickupPool.GetPrimary(level);
        }

        WeaponData sek = null;
        if (prefab.altSecondary && RndHelper.Bool(0.25f))
        {
            sek = pickupPool.GetWeightedWeapon(WeaponClass.Secondary, (TechTypes)prefab.altSecondary.techType, level);
        }
        else if (prefab.secondary)
        {
            sek = pickupPool.GetWeightedWeapon(WeaponClass.Secondary, (TechTypes)prefab.secondary.techType, level);
        }
        else
        {
            sek = pickupPool.GetSecondary(level);
        }

        //Init
        if (super)
        {
            ship.SetSuperBoss(prim, sek);
        }
        else
        {
            ship.SetBoss(prim, sek);
        }

        ship.Power = Ship.GetEnemyPower(ship.Level, difficulty);

        //Loot
        Loot.Instance.AddOrbitors(ship);
        Loot.Instance.AddDrone(ship);

        //Spawn
        ship.onDeathSpawns = OnDeathSpawns;
        s.Spawn(ship, 0.0f, true);

        //Each time the boss looses a certain amount of health, a new set of enemies will spawn
        //The fewer bosses their are the higher value this spawn buff gets
        float bufferHealth = Mathf.Clamp(bossPool.Count * 0.1f, 0.2f, 0.5f);

        bosses.Add(new BossInfo(ship.ID, bufferHealth));

        return ship.ID;
    }

    private void SpawnRival(SpawnPoint s, PilotData pilot)
    {
        ShipData prefab = shipPool.Get();
        Ship ship = Ship.Create(prefab, Vector3.zero, Quaternion.identity, Composer.EnemyTeam, pilot.shipColors, pilot.aiData, ShipClasses.Rival);

        //Weapons
        WeaponData prim = pickupPool.GetWeightedWeapon(WeaponClass.Primary, pilot.primary.techType, weaponLevel);
        WeaponData sek = pickupPool.GetWeightedWeapon(WeaponClass.Secondary, pilot.secondary.techType, weaponLevel);

        //Init
        ship.SetRival(pilot, rivalLevel, prim, sek);
        // Rival power uses difficulty in both arguments rather than ship level.
        ship.Power = Ship.GetEnemyPower(difficulty, difficulty);

        //Loot
        Loot.Instance.AddOrbitors(ship);
        Loot.Instance.AddDrone(ship);

        //Spawn
        ship.onDeathSpawns = OnDeathSpawns;
        s.Spawn(ship, 0.0f, true);

        //Use formation
        if (RndHelper.Bool(0.25f))
        {
            SpawnFormation(ship.ID, true);
        }
    }

    private Ship SpawnTreasure(Room r, ShipData prefab)
    {
        //Find a position NOT inside a structure
        SpawnPoint spawn = GetTreasurePoint(r);
        if (spawn == null) return null;
        float circleRadius = Singleton<LevelGenerator>.Instance.LevelScale * 2.0f;
        int raycasts = 4;
        treasureSpawnBuffer.Clear();
        for (int i = 0; i < raycasts; i++)
        {
            Vector3 dir = (Quaternion.Euler(0, (MathHelper.FDiv(i, raycasts) * 360.0f), 0) * Vector3.forward);
            // Looks in four directions for nearby static geometry; a hit moves the container
            // toward that wall, half the radius out, pulled back by its own size.
            if (Physics.Raycast(spawn.Point, dir, circleRadius, 1 << (int)Layer.Static))//Obstacle
            {
                Vector3 pos = spawn.Point + (dir * circleRadius / 2.0f) - (dir * prefab.modelData.collisionRadius);
                treasureSpawnBuffer.Add(pos);
            }
        }

        Vector3 treasureSpawnPos = spawn.Point;
        Quaternion treasureSpawnRot = Quaternion.Euler(0.0f, Random.Range(0.0f, 360.0f), 0.0f);

        if (treasureSpawnBuffer.Count > 0)
        {
            treasureSpawnPos = treasureSpawnBuffer.GetRandomElement();
        }

        //Create enemy container
        Ship treasureShip = Ship.Create(prefab, treasureSpawnPos, treasureSpawnRot, Composer.EnemyTeam, Colors.EnemyCommon, null, ShipClasses.Ignore);

        treasureMap[r].Add(treasureShip.ID);
        initialTreasureCount++;

        return treasureShip;
    }

    /// <summary>
    /// Generators are worth three times the room value on death, and their point leaves the room's
    /// spawn list so nothing respawns there.
    /// </summary>
    private int SpawnGenerator(SpawnPoint s, Room r, int forcefieldID)
    {
        ShipData prefab = enemyPool.GetGenerator();
        Ship generatorShip = Ship.Create(prefab, Vector3.zero, Quaternion.identity, Composer.EnemyTeam, null, null, ShipClasses.Ignore);

        generatorShip.onDeathSpawns = OnDeathSpawns;
        generatorShip.Trigger.forcefieldID = forcefieldID;

        generatorShip.SetEmissionColor(Colors.Objective[forcefieldID].Color);

        //Lock doors that use the forcefield
        foreach (Forcefield f in Composer.Level.forcefieldGroups[forcefieldID])
        {
            f.OnLocked();
        }

        s.Spawn(generatorShip, r.layout.spawnValue * 3.0f, false);

        spawnPoints[r].Remove(s);

        return generatorShip.ID;
    }

    private SpawnPoint GetTreasurePoint(Room r)
    {
        spawnPointBuffer.Clear();
        foreach (SpawnPoint s in spawnPoints[r])
        {
            if (!s.IsAlive)
            {
                //Make sure it does not belong to static or spawn only area
                if (s.TerrainTag == (uint)UNavmesh.Tags.StaticChecked)
                {
                    spawnPointBuffer.Add(s);
                }
            }
        }

        if (spawnPointBuffer.Count > 0)
        {
            return spawnPointBuffer.GetRandomElement();
        }

        return null;
    }

    private SpawnPoint GetSpawnPoint(Room r)
    {
        spawnPointBuffer.Clear();
        foreach (SpawnPoint s in spawnPoints[r])
        {
            if (!s.IsAlive)
            {
                spawnPointBuffer.Add(s);
            }
        }

        if (spawnPointBuffer.Count > 0)
        {
            return spawnPointBuffer.GetRandomElement();
        }

        return null;
    }

    /// <summary>
    /// Null when the room has no unused static point left; each call rebuilds the room's queue.
    /// </summary>
    private SpawnPoint GetStaticPoint(Room r)
    {
        if (!staticMap[r].TryDequeue(out SpawnPoint s)) return null;

        statics[r].Add(s);

        UpdateStaticMap(r);

        return s;
    }

    private ShipData GetFormationPrefab(Ship leader, float maxRadius)
    {
        formationBuffer.Clear();

        //Find enemy prefabs that should move with leader
        foreach (ShipData prefab in formationPrefabs)
        {
            //Ignore leveled up ai
            if (leader.ShipClass == ShipClasses.Common)
            {
                if (prefab.level > leader.Level ||
                prefab.modelData.collisionRadius > leader.CollisionRadius)
                {
                    continue;
                }
            }

            float prefabRad = leader.CollisionRadius + prefab.modelData.collisionRadius;
            if (prefabRad <= maxRadius)
            {
                formationBuffer.Add(prefab);
            }
        }

        if (formationBuffer.Count > 0)
        {
            return formationBuffer.GetRandomElement();
        }

        return null;
    }

    private void SpawnFormation(int leaderID, bool teleport)
    {
        Ship leader = Entity.Get(leaderID) as Ship;

        //Make sure it's not null or a leveled up enemy(10/09/2017 temporary fix)
        if (!leader || (!leader.Pilot && !leader.ShipData.aiData.FormationMember))
        {
            return;
        }


        Room r = Room.GetNearest(leader.transform.position);

        spawnPointBuffer.Clear();

        //Find viable spawn points
        for (int i = 0; i < 2; i++)
        {
            SpawnPoint s = GetSpawnPoint(r);
            // GetSpawnPoint leaves the room's free points in the buffer, and the followers take
            // its first two, so two must be free.
            if (s != null && spawnPointBuffer.Count > 1)
            {
                spawnPointBuffer.Add(s);
            }
            else
            {
                return;
            }
        }

        //Find which structure fits three times in the radius of the leader(prevent too big enemies fitting)
        ShipData prefab = GetFormationPrefab(leader, (Singleton<LevelGenerator>.Instance.LevelScale * 0.5f));

        if (prefab)
        {
            for (int i = 0; i < 2; i++)
            {
                int followerID = SpawnEnemy(spawnPointBuffer[i], r.layout.spawnValue, teleport, false, prefab);

                //Make sure it's followed by leader
                Ship follower = Entity.Get(followerID) as Ship;
                follower.AI.SetFormation(leader);

                //Add to lists so that it will not respawn later
                triggeredEnemies.Add(followerID);
            }
        }
        else
        {
            return;
        }
    }

    private void UpdateTreasure()
    {
        bool spawnBonus = false;

        foreach (KeyValuePair<Room, List<int>> kvp in treasureMap)
        {
            treasureBuffer.Clear();
            // Collects indices from the end backwards, so removing them in that order keeps the
            // remaining indices valid.
            for (int i = kvp.Value.Count - 1; i >= 0; i--)
            {
                Ship e = Entity.Get(kvp.Value[i]) as Ship;
                if (!e || e.State == Ship.StateTypes.Dead)
                {
                    treasureBuffer.Add(i);
                    AddSpawnBudget(kvp.Key.layout.spawnValue * enemyDensity);
                    spawnBonus = true;
                }
            }

            foreach (int i in treasureBuffer)
            {
                kvp.Value.RemoveAt(i);
            }
        }

        if (spawnBonus)
        {
            SpawnWave();
        }
    }

    private void UpdateElites()
    {
        if (specialTimer > 0)
        {
            specialTimer -= Time.deltaTime;
        }

        for (int i = elites.Count - 1; i >= 0; i--)
        {
            Ship ship = Entity.Get(elites[i]) as Ship;

            // Only a vanished entity counts here, not one merely in the dead state.
            if (!ship)
            {
                elites.Remove(elites[i]);
                if (bossPool.Count > 0)
                {
                    //If this is the last elite an boss is about to spawn then skip 50% chance
                    int bossSpawnAmt = 0;

                    //Spawn another boss to match
                    if (bossPool.Count > elites.Count)
                    {
                        bossSpawnAmt = bossPool.Count - elites.Count;
                    }
                    else if (RndHelper.Bool(LevelIntensity))
                    {
                        bossSpawnAmt++;
                    }

                    bossSpawnBuffer += bossSpawnAmt;
                    bossSpawnBuffer = Mathf.Clamp(bossSpawnBuffer, 0, bossPool.Count);
                }
            }
        }
    }

    private void UpdateBosses()
    {
        if (bossSpawnBuffer > 0 && specialTimer <= 0)
        {
            Room r = GetBossRoom();

            //Spawn boss at random empty spawn point in boss room
            if (r)
            {
                SpawnPoint s = GetSpawnPoint(r);
                if (s != null)
                {
                    if (bossPool.Count == 0)
                    {
                        Debug.LogError("Boss pool is empty");
                    }

                    //Spawn boss
                    ShipData showPiece = bossPool.GetRandomElement();
                    // The last boss in the pool becomes a super boss when the level asks for one.
                    int bossID = SpawnBoss(s, showPiece, (Composer.Level.spawnSuperBoss && bossPool.Count == 1));
                    bossPool.Remove(showPiece);
                    bossSpawnBuffer--;
                    specialTimer = specialDelay * RndHelper.Mod(0.5f);

                    //Rogue AI enemies roam around in pairs
                    if (RndHelper.Bool(0.35f))
                    {
                        SpawnFormation(bossID, true);
                    }
                }
            }
        }

        //Update progress
        for (int i = bosses.Count - 1; i >= 0; i--)
        {
            Ship e = Entity.Get(bosses[i].id) as Ship;
            if (e)
            {
                float currentHealth = e.HullPercent;
                float healthDelta = bosses[i].lastSpawnHealthPercentage - currentHealth;
                if (healthDelta >= bosses[i].spawnHealthThreshold)
                {
                    // Integer division: 4 / (1 + n) gives 2 for one boss, 1 for two or three and 0
                    // for four or more, so the Max floor of 1 then applies.
                    float spawnValue = 4 / (1 + initialBossCount);
                    spawnValue *= RndHelper.Mod(0.5f);
                    spawnValue = Mathf.Max(1, spawnValue);

                    SpawnBudget += spawnValue;
                    SpawnWave(e.Room);
                    bosses[i].lastSpawnHealthPercentage = currentHealth;
                }
            }
            else
            {
                bosses.RemoveAt(i);

                // After each boss death, rivals exceeding the remaining boss count are queued.
                int rivalspawnValue = bosses.Count + bossPool.Count;
                if (rivalPool.Count > rivalspawnValue)
                {
                    rivalSpawnBuffer = rivalPool.Count - rivalspawnValue;
                }
            }
        }
    }

    private void UpdateRivals()
    {
        // Shares specialTimer with bosses, so bosses and rivals never spawn within the same
        // cool-down.
        if (rivalPool.Count > 0 & specialTimer <= 0 && rivalSpawnBuffer > 0)
        {
            Room r = GetBossRoom();

            if (r)
            {
                SpawnPoint s = GetSpawnPoint(r);
                if (s != null)
                {
                    PilotData p = rivalPool.GetRandomElement();
                    rivalPool.Remove(p);
                    rivalSpawnBuffer--;

                    SpawnRival(s, p);
                    specialTimer = specialDelay * RndHelper.Mod(0.5f);
                }
            }
        }
    }
}
