using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Pathfinding;
using Random = UnityEngine.Random;
using Delaunay;
using Delaunay.Geo;

public class LevelGenerator : Singleton<LevelGenerator>
{
    public const int maxLevelSize = 12000;
    public float levelSize;
    public float nodeDensity;
    public ReflectionProbe roomReflectionProbePrefab;
    public ReflectionProbe envReflectionProbePrefab;
    private ReflectionProbe envProbe;
        
    public SceneryPool wallPool;
    public SceneryPool floorPool;
    public SceneryPool pillarPool;
    public SceneryPool holePool;
        
    public SceneryPool floorDecalPool;
    public SceneryPool floorLightPool;
    public SceneryPool wallLightDecalPool;
        
    public SceneryPool doorPool;
    public RoomPool cachePool;

    public MapData mapData;
    [SerializeField] private Material backdropMaterial;
    private float pillarOffsetY = -0.05f;
    private static float reflectionProbeSize = 5;
        
    private class SceneryPlacement
    {
        public Scenery prefab;
        public Vector3 position;
        public Quaternion rotation;
        public List<SceneryNode> nodes;

        public SceneryPlacement(Scenery prefab, Vector3 position, Quaternion rotation, List<SceneryNode> nodes)
        {
            this.prefab = prefab;
            this.position = position;
            this.rotation = rotation;
            this.nodes = nodes;
        }
    }
        
    private class RoomPlacement
    {
        public Vector3 position;
        public Quaternion rotation;
        public RPortal from;
        public RPortal to;
    }

    private struct RoomOffset
    {
        public Vector2 position;
        public float rotation;
    }

    public static float ReflectionProbeSize { get { return reflectionProbeSize; } }

    public List<Room> Rooms { get { return level.rooms; } }

    /// <summary>
    /// levelSize cancels out (when it is non-zero), so the tile size is 1 / nodeDensity. For
    /// example, a nodeDensity of 0.5 gives tiles 2 units wide. Every world-space size in this class
    /// is a multiple of this value.
    /// </summary>
    public float LevelScale { get { return levelSize / (levelSize * nodeDensity); } }

    public float FloorHeight { get { return -1.25f; } }

    public Vector3 FloorOffset { get { return Vector3.up * FloorHeight; } }

    private HashSet<Node> destructableSceneryNodes = null;
    private HashSet<Node> lightNodes = null;
    private Soundscape soundscape;
    private List<GameObject> backdropScenery = new List<GameObject>();
    private GameObject backdrop;
    private Level level;
    private Level prevLevel;
    private float lastProgressValue;
    private Action<Level> onLevelGenerated;
    private Action<int> onGenerationProgress;
    private bool isClearingLevel = false;
    private const float backdropHeight = -11;

    public void Generate(Level level, Action<int>onProgress, Action<Level>onCompleted)
    {
        this.level = level;
        level.graphIndex = 0;
        onLevelGenerated = onCompleted;
        onGenerationProgress = onProgress;
        StartCoroutine(GenerateLevel());
    }

    IEnumerator ClearPrevLevel()
    {
        // On the first level there is nothing to clear.
        if (prevLevel == null) yield break;

        while (isClearingLevel) yield return null;

        // The flag lets GenerateLevel wait until the old level is gone and its assets are
        // unloaded.
        isClearingLevel = true;
        ClearLevel(prevLevel);
        yield return new WaitForEndOfFrame();
        AsyncOperation unload = Resources.UnloadUnusedAssets();
        while (!unload.isDone) yield return new WaitForEndOfFrame();
        isClearingLevel = false;
    }

    IEnumerator GenerateLevel()
    {
        // Keep seed the same so all maps will have same scenery positions
        Random.InitState(Singleton<Composer>.Instance.Session.Seed);
        float farClipPlane = Camera.main.farClipPlane;
        ResetGenerationProgress();
        UpdateGenerationProgress(0);
        yield return new WaitForEndOfFrame();
        // Clear unused asset bundles asynchronously to free up memory
        StartCoroutine(ClearPrevLevel());
        // Cache the previous level so we can clear if later
        prevLevel = level;
        // If we are still clearing the previous level before generation, wait for it to complete
        while (isClearingLevel) yield return new WaitForEndOfFrame();
        AstarPath.active.FlushWorkItems();
        yield return new WaitForEndOfFrame();
        ProceduralLevel();
        yield return new WaitForEndOfFrame();
        UpdateGenerationProgress(0.6f);
        CreateNavGraph(LevelScale / 2f);
        while (AstarPath.active.IsAnyWorkItemInProgress) yield return new WaitForEndOfFrame();
        CreateBackdropScenery();
        Singleton<EnvironmentGenerator>.Instance.GenerateEnvironment(level.environment);

        // Create all reflection probes
        foreach (Room r in Rooms)
            r.RenderReflectionProbes();
        // Render Level Reflection Probe
        CreateEnvReflectionProbe();

        CreateRoomGraph();
        yield return new WaitForSeconds(1);
        UpdateGenerationProgress(1);
        yield return new WaitForEndOfFrame();


        level.rooms = Rooms;
        // The far clip plane is restored to the value it had before generation began.
        Camera.main.farClipPlane = farClipPlane;
        Debug.Log("Level Generated");
        yield return new WaitForEndOfFrame();
        System.GC.Collect();
        onLevelGenerated(level);
        yield return new WaitForEndOfFrame();
        // Instantiate level soundscape
        soundscape = Instantiate(level.environment.soundscape);
    }

    private void ClearLevel(Level level)
    {      
        // Wait for graph calculations to finish before deleting assets
        AstarPath.active.FlushWorkItems();

        // Destroy all rooms
        foreach (Room r in level.rooms)
        {
            Destroy(r.gameObject);
        }
        // Destroy only takes effect at the end of the frame, so the root is hidden at once.
        level.roomRoot.gameObject.SetActive(false);
        Destroy(level.roomRoot.gameObject);

        // Remove soundscape
        if (soundscape) Destroy(soundscape.gameObject);
        // Clear previous probes
        if (envProbe) Destroy(envProbe);

        // Despawn projectiles
        Projectile[] projectiles = FindObjectsOfType<Projectile>();
        // Despawn AOEs
        AreaOfEffect[] AOEs = FindObjectsOfType<AreaOfEffect>();
        // Despawn equipment
        Equipment[] equipment = FindObjectsOfType<Equipment>();
        // Clear scenery (rubble)
        Scenery[] scenery = FindObjectsOfType<Scenery>();
        // Ships
        Ship[] ships = FindObjectsOfType<Ship>();
        // Environment effects
        EnvironmentFX[] effects = FindObjectsOfType<EnvironmentFX>();

        Pickup[] pickups = FindObjectsOfType<Pickup>();
        foreach (Pickup p in pickups)
            p.Despawn();
        // Projectiles
        foreach (Projectile p in projectiles)
            p.Despawn();
        // AOEs
        foreach (AreaOfEffect a in AOEs)
            PoolHelper.Get(PoolHelper.Types.Entities).Despawn(a.transform);
        // Scenery
        foreach (Scenery s in scenery)
            Destroy(s.gameObject);
        // Backdrop scenery
        foreach (GameObject go in backdropScenery)
            Destroy(go.gameObject);
        backdropScenery.Clear();
        // Ships (except players)
        foreach (Ship s in ships) {
            // Ships outside the player team are despawned, and so are player-team ships marked as
            // spawns.
            if (s.Team != Composer.PlayerTeam || s.IsSpawn)
                s.Despawn();
        }
        // Effects
        foreach (EnvironmentFX effect in effects)
            Destroy(effect.gameObject);
        // Clear Backdrop
        if (backdrop) Destroy(backdrop);
        GC.Collect();
    }

    private void CreateRoomReflectionProbe(Vector3 pos, Room r, float radius) {

        Vector3 size = new Vector3(radius, LevelScale * 1.5f, radius);
        ReflectionProbe probe = Instantiate(roomReflectionProbePrefab, pos, Quaternion.identity);
        probe.size = size;
        probe.blendDistance = radius * 0.25f;
        r.reflectionProbes.Add(probe);
    }

    private void CreateEnvReflectionProbe() {
        envProbe = Instantiate(envReflectionProbePrefab, Vector3.zero, Quaternion.identity);
        envProbe.RenderProbe();
    }

    private void CreateNavGraph(float nodeSize)
    {
        // The play graph uses 8 neighbours and half-tile nodes over a fixed 500 x 500 area. The
        // per-room build graph uses 4 neighbours and one node per tile.
        AstarPath.active.euclideanEmbedding.mode = HeuristicOptimizationMode.Random;
        Graph.neighbours = NumNeighbours.Eight;
        Graph.collision.collisionCheck = false;
        Graph.collision.heightCheck = true;
        Graph.collision.diameter = 1.4f;
        Graph.collision.height = 10;
        Graph.collision.thickRaycastDiameter = 1;
        Graph.center = Vector3.zero;
        Graph.SetDimensions(500,500,nodeSize);
        Graph.Scan();
        // Nodes are flattened to y = 0 and then probed straight down on layer 14. The floor and
        // hole colliders on that layer sit at FloorHeight, so a ray of length |FloorHeight|
        // reaches them. Nodes with no hit keep their tag.
        Graph.GetNodes((node) => {
            Vector3 pos = (Vector3)node.position;
            pos.Set(pos.x, 0, pos.z);
            node.position = new Int3(pos);
            RaycastHit hit;
            if (Physics.Raycast(pos, Vector3.down, out hit, Mathf.Abs(FloorHeight), LayerHelper.floorMask))
            {
                Scenery s = hit.collider.GetComponent<Scenery>();
                if (s.type == SceneryTypes.Hole)
                    node.Tag = (uint)Level.NodeTags.Hole;
                else if (s.type == SceneryTypes.Floor)
                    node.Tag = (uint)Level.NodeTags.Floor;
            }
        });
    }

    /// <summary>
    /// The index wraps around once. For example, with max 3, -1 gives 3 and 4 gives 0.
    /// </summary>
    private int ConstrainIndex(int index, int max)
    {
        if (index >= 0 && index <= max)
        {
            return index;
        }
        else
        {
            if (index < 0)
                return max + index + 1;
            else
                return (index - max - 1);
        }
    }

    private Vector2Int GetRoomSize(Vector2Int min, Vector2Int max) {
        int w = Random.Range(min.x, max.x + 1);
        int h = Random.Range(min.y, max.y + 1);
        // Rooms are at least 3 tiles on each side, and the dimensions are swapped half of the
        // time.
        w = Mathf.Max(3, w);
        h = Mathf.Max(3, h);
        Vector2Int size = new Vector2Int(w, h);
        if (RndHelper.Bool()) size = new Vector2Int(size.y, size.x);
        return size;
    }

    public void GenerateMapLevel(Level level) {
        this.level = level;
        level.graphIndex = 1;
        // The map copy is built 1000 units forward on graph 1 so it does not overlap the play
        // level on graph 0.
        CreateLayout(Vector3.forward * 1000);
        level.map = Map.Create(mapData, level);
        foreach (Room r in level.rooms)
        {
            CreateRoomGraph(r);
            GenerateLayout(r);

            level.map.Scan(r);
        }
        level.map.ResetPivot();

        // Disable the room root
        level.roomRoot.gameObject.SetActive(false);
    }

    private void ProceduralLevel()
    {
        CreateLayout(Vector3.zero);

        foreach (Room r in Rooms)
        {
            // Create nav graph to generate map on
            CreateRoomGraph(r);
            // Create layout in node graph
            GenerateLayout(r);
            // Create scenery nodes out of node graph
            CreateSceneryNodes(r);
            // Generate scenery and insert relevant geometry
            GenerateScenery(r);
            // Generate lights
            CreateLights(r);
            // Forcefields
            CreateForcefields(r);
            // Firewalls
            CreateFirewalls(r);
            // Barricades
            CreateBarricades(r);
            // Doors
            CreateDoors(r);
            // Create alarms
            CreateAlarms(r);
            // Reflection probes
            CreateReflectionProbes(r);
            // Set up room materials
            SetupRoomMaterials(r, level.environment.roomEnv, level.environment.atmosphere.fogColor.Normalize());
            // Batching runs after the materials are assigned, so the combined meshes use the final
            // shaded materials.
            StaticBatchingUtility.Combine(r.SceneryRoot.gameObject);
        }
    }

    public void CreateLayout(Vector3 origin)
    {
        level.rooms.Clear();
        level.roomRoot = new GameObject(level.location.name + " Rooms").transform;
        level.roomRoot.position = origin;

        // Keep seed the same so all maps will have same scenery positions
        Random.InitState(level.seed);
        foreach (RoomLayout layout in level.location.layout.rooms)
        {
            // parent indexes level.rooms, so it must refer to a room placed earlier. Rooms that
            // failed placement are not in the list.
            Room prev = layout.parent < 0 ? null : level.rooms[layout.parent];
            Room current = PlaceProceduralRoom(layout, prev);
            if (current) level.rooms.Add(current);
            else Debug.LogError("Room placement is null - " + level.location.name);
        }
    }

    private Room PlaceProceduralRoom(RoomLayout layout, Room prevRoom = null)
    {
        Vector2Int size = GetRoomSize(layout.sizeMin, layout.sizeMax);
        Vector3 pos = level.roomRoot.position;
        // If previous room is specified, get a valid random placement
        if (prevRoom)
        {
            List<Vector3> placements = GetRoomPlacements(prevRoom, size);
            // If placement count is 0, try the opposite room size
            if (placements.Count == 0)
            {
                // If no position fits, the room is tried once more with its dimensions swapped. If
                // that also fails, the room is skipped.
                size = new Vector2Int(size.y, size.x);
                placements = GetRoomPlacements(prevRoom, size);
                if (placements.Count == 0)
                    return null;
            }
            pos = placements.GetRandomElement();
        }

        Room room = CreateProceduralRoom(size, pos);
        // Store the layout we used to create the room in the room
        room.layout = layout;
        // Create portal points and place portals
        if (prevRoom) ConnectRooms(room, prevRoom);
        return room;
    }

    private void ConnectRooms(Room from, Room to)
    {
        List<RPortal> portals = new List<RPortal>();
        List<Vector3> placements = GetDoorPlacements(from, to);
        float portalWidth = Random.Range(from.layout.portalWidthMin, from.layout.portalWidthMax);
        // portalWidth is the fraction of the available slots to open. At least one portal is
        // always made, so connected rooms are always joined.
        int doorCount = Mathf.RoundToInt(placements.Count * portalWidth);
        doorCount = Mathf.Max(doorCount, 1);
        for (int i = 0; i < doorCount; i++)
        {
            Vector3 randPlacement = placements.GetRandomElement();
            // The chosen slot is removed, so two portals never share a position.
            placements.Remove(randPlacement);
            RPortal portal = CreatePortal(from, to, randPlacement);
            // The rooms are connected only once, however many portals they share.
            if (i == 0) from.ConnectTo(to);
            portals.Add(portal);
        }
        // portalGroups is keyed by the neighbouring room. The force field, firewall, door and
        // barricade steps rely on this map.
        from.portalGroups.Add(to, portals);
    }

    private Room CreateProceduralRoom(Vector2Int size, Vector3 pos)
    {
        GameObject go = new GameObject();
        Room room = go.AddComponent<Room>();
        room.transform.position = pos;
        BoxCollider b = go.AddComponent<BoxCollider>();
        b.isTrigger = true;
        // The trigger box is 10 units tall and covers the room's full tile footprint in world
        // units.
        b.size = new Vector3(size.x, 10, size.y) * LevelScale;
        room.enabled = false;
        // Id equals the room's index in level.rooms, because it is read before the room is
        // appended.
        room.Id = level.rooms.Count;
        room.roomEnv = level.environment.roomEnv;
        // Disable for now, we'll move this to a gizmo thing later
        room.gameObject.layer = LayerHelper.room;
        room.name = "Room " + level.rooms.Count + " " + size.x + "x" + size.y;
        room.tileSize = size;
        room.transform.parent = level.roomRoot;
        
        // Special pick from random for vertex lighting
        List<Color> colors = new List<Color>();
        Atmosphere a = level.environment.atmosphere;
        colors.Add(a.fogColor.Normalize());
        colors.Add((a.skyboxColorBottom + a.fogColor).Normalize());
        colors.Add((a.skyboxColorHorizon + a.fogColor).Normalize());
        colors.Add((a.skyboxColorTop + a.fogColor).Normalize());
        // The room picks one of four colours, each normalised so that all rooms get a similar
        // brightness.
        room.lightColor = colors.GetRandomElement();

        return room;
    }

    public Vector3 GetPlayerSpawn(Room r)
    {
        Pathfinding.NNConstraint nn = new Pathfinding.NNConstraint();
        nn.tags = 1 << (int)Level.NodeTags.Floor | 1 << (int)Level.NodeTags.Hole;

        GraphNode node = AstarPath.active.data.graphs[level.graphIndex].GetNearestForce(r.transform.position, nn).node;
        return (Vector3)node.position;
    }

    private List<Vector3> GetRoomPlacements(Room prevRoom, Vector2Int size)
    {
        List<Vector3> placements = new List<Vector3>();
        for (int i = 0; i < 4; i++)
        {
            Vector3 extents = new Vector3(size.x, 1, size.y) * LevelScale / 2;
            // For sides 2 and 3 the rooms meet along the z axis, so the roles of the x and y tile
            // counts swap.
            int width = i >= 2 ? prevRoom.tileSize.y + size.y : prevRoom.tileSize.x + size.x;
            int height = i >= 2 ? prevRoom.tileSize.x + size.x : prevRoom.tileSize.y + size.y;
            Vector3 start = Vector3.zero;
            Vector3 pivot = Vector3.zero;
            switch (i) {
                case 0:
                    start = Vector3.forward;
                    pivot = Vector3.right;
                    break;
                case 1:
                    start = Vector3.back;
                    pivot = Vector3.left;
                    break;
                case 2:
                    start = Vector3.right;
                    pivot = Vector3.forward;
                    break;
                case 3:
                    start = Vector3.left;
                    pivot = Vector3.back;
                    break;
            }
            
            // j starts at 3 and stops 3 short of the combined width, which keeps the new room from
            // sliding off the corners of the previous one. For example, widths 10 + 6 give 16 and
            // try j = 3..12, which is 10 offsets.
            for (int j = 3; j < width - 3; j++)
            {
                Vector3 placement = prevRoom.transform.position;
                // height is the sum of both room sizes on this axis. Half of it moves the new
                // centre exactly to where the two rooms share an edge.
                placement += start * height * LevelScale / 2;
                placement += pivot * Mathf.RoundToInt(j - width / 2) * LevelScale;

                // When one room has an odd tile count and the other an even one, their tile
                // centres are half a tile apart. The shift keeps both grids aligned so the portal
                // nodes line up.
                if (i < 2) {
                    if (prevRoom.tileSize.x % 2 == 0 && size.x % 2 != 0) {
                        placement += pivot * LevelScale / 2;
                    }
                    else if (prevRoom.tileSize.x % 2 != 0 && size.x % 2 == 0) {
                        placement += pivot * LevelScale / 2;
                    }
                }
                else {
                    if (prevRoom.tileSize.y % 2 == 0 && size.y % 2 != 0)
                    {
                        placement += pivot * LevelScale / 2;
                    }
                    else if (prevRoom.tileSize.y % 2 != 0 && size.y % 2 == 0)
                    {
                        placement += pivot * LevelScale / 2;
                    }
                }
                
                bool validSpot = true;

                // Rooms carry trigger boxes on layer 20. Touching the previous room is expected,
                // because they share an edge. Any other room in the box rejects the spot.
                int count = Physics.OverlapBoxNonAlloc(placement, extents, PhysicsHelper.cBuffers[0], Quaternion.identity, LayerHelper.roomMask);
                for (int k = 0; k < count; k++)
                {
                    Collider col = PhysicsHelper.cBuffers[0][k];
                    if (col.gameObject != prevRoom.gameObject)
                    {
                        validSpot = false;
                        break;
                    }
                }
                if (validSpot)
                    placements.Add(placement);
            }
        }
        return placements;
    }

    private List<Vector3> GetDoorPlacements(Room r1, Room r2)
    {
        int dir = GetRoomDir(r1, r2);
        List<Vector3> placements = new List<Vector3>();
        Vector3 pos1 = r1.transform.position;
        Vector3 pos2 = r2.transform.position;
        Vector3 zDir = Vector3.zero;
        Vector3 xDir = Vector3.zero;
        switch (dir)
        {
            case 0:
                zDir = Vector3.forward;
                xDir = Vector3.right;
                break;
            case 1:
                zDir = Vector3.back;
                xDir = Vector3.right;
                break;
            case 2:
                zDir = Vector3.right;
                xDir = Vector3.forward;
                break;
            case 3:
                zDir = Vector3.left;
                xDir = Vector3.forward;
                break;
        }

        Vector3 zCenter = pos1;
        if (dir < 2) zCenter += zDir * r1.Size.y / 2;
        else zCenter += zDir * r1.Size.x / 2;

        DebugGizmo.Create(zCenter, 4, Color.yellow);
        float x1 = 0, x2 = 0;
        
        // X-Axis room overlap
        if (dir < 2)
        {
            x1 = Mathf.Max(pos1.x - r1.Size.x / 2, pos2.x - r2.Size.x / 2);
            x2 = Mathf.Min(pos1.x + r1.Size.x / 2, pos2.x + r2.Size.x / 2);
        }
        // Z-Axis room overlap
        else
        {
            x1 = Mathf.Max(pos1.z - r1.Size.y / 2, pos2.z - r2.Size.y / 2);
            x2 = Mathf.Min(pos1.z + r1.Size.y / 2, pos2.z + r2.Size.y / 2);
        }

        Vector3 p1 = Vector3.zero;
        Vector3 p2 = Vector3.zero;
        if (dir < 2)
        {
            p1 = new Vector3(x1, zCenter.y, zCenter.z);
            p2 = new Vector3(x2, zCenter.y, zCenter.z);
        }
        else
        {
            p1 = new Vector3(zCenter.x, zCenter.y, x1);
            p2 = new Vector3(zCenter.x, zCenter.y, x2);
        }

        float dist = dir < 2 ? Mathf.Abs(p1.x - p2.x) : Mathf.Abs(p1.z - p2.z);
        Vector3 center = (p1 + p2) / 2.0f;
        int portalCount = Mathf.RoundToInt(dist / LevelScale);
        // The first and last slots are skipped, so no portal sits in the corner of the overlap.
        // For example, an overlap of 8 units at scale 1 gives portalCount 8 and uses i = 1..6,
        // which gives offsets -2.5..2.5 from the centre after the half-tile shift.
        for (int i = 1; i < portalCount - 1; i++)
        {
            Vector3 placement = center;
            placement += xDir * ((MathHelper.FDiv(i, portalCount) - 0.5f) * dist);
            placement += xDir * LevelScale / 2;
            placements.Add(placement);
        }

        return placements;
    }

    private int GetRoomDir(Room from, Room to) {
        Vector3 dir = to.transform.position - from.transform.position;
        // Each axis offset is divided by the combined half size on that axis. This means long,
        // thin rooms pick the side they actually touch rather than the axis with the larger raw
        // offset. The return values are 0 for +z, 1 for -z, 2 for +x and 3 for -x.
        float mag1 = (dir.z / ((from.Size.y + to.Size.y) / 2));
        float mag2 = (dir.x / ((from.Size.x + to.Size.x) / 2));
        if (Mathf.Abs(mag1) > Mathf.Abs(mag2)) {
            if (mag1 > 0) return 0;
            else return 1;
        }
        else {
            if (mag2 > 0) return 2;
            else return 3;
        }
    }

    // Graph the current room for building
    private GridGraph Graph { get { return AstarPath.active.data.graphs[level.graphIndex] as GridGraph; } }

    private void CreateRoomGraph(Room r)
    {
        // Create node graph
        AstarPath.active.euclideanEmbedding.mode = HeuristicOptimizationMode.None;
        Graph.neighbours = NumNeighbours.Four;
        Graph.collision.collisionCheck = false;
        Graph.collision.heightCheck = false;
        Graph.center = r.transform.position;
        Graph.SetDimensions(r.tileSize.x, r.tileSize.y, LevelScale);
        Graph.Scan();
        AstarPath.active.FlushWorkItems();
        // In a fresh grid, only the border nodes have fewer than 4 neighbours. This leaves a ring
        // of Air around the room with everything inside tagged Wall. Later steps carve Floor and
        // Hole out of the Wall interior and never touch the Air ring.
        Graph.GetNodes((n) => { 
            int c = GetConnectionCount(n);
            if (c < 4) {
                n.Tag = (uint) Level.NodeTags.Air;
            }
            else {
                n.Tag = (uint)Level.NodeTags.Wall;
            }
        });
    }

    private int GetTagCount(int tag)
    {
        int tagCount = 0;
        Graph.GetNodes(n => {
            if (n.Tag == tag) tagCount++;
            });
        return tagCount;
    }

    public static int GetConnectionCount(GraphNode n, int tag = -1)
    {
        int nConnections = 0;
        n.GetConnections(c =>
        {
            if (tag < 0 || c.Tag == tag)
                nConnections++;
        });
        return nConnections;
    }

    public static int GetConnectionCountMask(GraphNode n, int mask)
    {
        int nConnections = 0;
        n.GetConnections(c =>
        {
            if ((mask & (1 << (int)c.Tag)) != 0)
                nConnections++;
        });
        return nConnections;
    }

    private Seeker GetSeeker()
    {
        GameObject goSeeker = new GameObject("Seeker");
        Seeker seeker = goSeeker.AddComponent<Seeker>();
        // Air is excluded and Floor and Hole are added on top of the default tags. Wall therefore
        // stays traversable for carving.
        seeker.traversableTags = seeker.traversableTags & ~(1 << (int)Level.NodeTags.Air);
        seeker.traversableTags = seeker.traversableTags | (1 << (int)Level.NodeTags.Floor);
        seeker.traversableTags = seeker.traversableTags | (1 << (int)Level.NodeTags.Hole);
        return seeker;
    }

    private List<GraphNode> GetNodeMask(Room r, MaskTypes maskType)
    {
        switch (maskType)
        {
            case MaskTypes.None:
                List<GraphNode> noneMask = new List<GraphNode>();
                Graph.GetNodes((n) =>
                {
                    if (n.Tag != (uint)Level.NodeTags.Air)
                        noneMask.Add(n);
                });
                return noneMask;
            case MaskTypes.Center:
                return GetCenterMask(r, r.layout.maskMin, r.layout.maskMax);
            default:
                return null;
        }
    }


    private List<GraphNode> GetCenterMask(Room r, float min, float max)
    {
        float minDistX = r.Size.x * min * 0.5f;
        float maxDistX = r.Size.x * max * 0.5f;
        float minDistZ = r.Size.y * min * 0.5f;
        float maxDistZ = r.Size.y * max * 0.5f;
        List<GraphNode> mask = new List<GraphNode>();
        Graph.GetNodes((n) => {
            if (n.Tag != (uint)Level.NodeTags.Air) { 
                Vector3 pos = (Vector3)n.position;
                Vector3 dist = pos - r.transform.position;
                float x = Mathf.Abs(dist.x);
                float z = Mathf.Abs(dist.z);
                if (x >= minDistX && x <= maxDistX && z >= minDistZ && z <= maxDistZ) mask.Add(n);
            }
        });
        return mask;
    }

    private List<GraphNode> GetNodes(int mask = -1) {
        List<GraphNode> nodes = new List<GraphNode>();
        Graph.GetNodes((n) => {
            if (mask < 0 || ((1 << (int)n.Tag) & mask) != 0) nodes.Add(n);
        });
        return nodes;
    }

    private void GenerateLayout(Room r)
    {
        Seeker seeker = GetSeeker();
        // Create points
        // Group
        List<Vector2> points = new List<Vector2>();
        // Layout from room layout
        KruskalType span = r.layout.spanType;
        List<Vector3> pathPoints = new List<Vector3>();
        // grids counts the cells between nodes. For example, a 6 x 4 room gives 5 * 3 = 15.
        int grids = (r.tileSize.x - 1) * (r.tileSize.y - 1);
        int floorCount = Mathf.RoundToInt(grids * r.layout.floorDensity * RndHelper.Mod(0.25f));
        int holeCount = Mathf.RoundToInt(grids * r.layout.holeDensity * RndHelper.Mod(0.25f));

        List<GraphNode> floorMask = GetNodeMask(r, r.layout.maskType);
        for (int i = 0; i < floorCount; i++)
        {
            GraphNode node = floorMask.GetRandomElement();
            floorMask.Remove(node);
             int size = Mathf.RoundToInt(r.layout.floorSize * RndHelper.Mod(0.5f));
            Vector3 v = (Vector3)node.position;
            SetTagArea(v, size, (uint)Level.NodeTags.Floor);
            pathPoints.Add(v);
            points.Add(new Vector2(v.x, v.z));
            // The loop stops once the mask is used up, so floorCount can exceed the available
            // nodes.
            if (floorMask.Count == 0) {
                break;
            }
        }

        List<GraphNode> holeMask = GetNodeMask(r, r.layout.maskType);
        for (int i = 0; i < holeCount; i++)
        {
            GraphNode node = holeMask.GetRandomElement();
            holeMask.Remove(node);
            int size = Mathf.RoundToInt(r.layout.holeSize * RndHelper.Mod(0.5f));
            Vector3 v = (Vector3)node.position;
            SetTagArea(v, size, (uint)Level.NodeTags.Hole);
            // A hole at an existing floor point would add a duplicate site to the Voronoi, so it
            // is skipped.
            if (!pathPoints.Contains(v)) {
                pathPoints.Add(v);
                points.Add(new Vector2(v.x, v.z));
            }
            if (holeMask.Count == 0) {
                break;
            }
        }

        // Portal nodes are forced to Floor so the carved paths reach every opening. The Voronoi
        // uses the exact portal position, while the roam network uses the node position.
        foreach (RPortal p in r.portals)
        {
            GraphNode node = Graph.GetNearest(p.transform.position).node;
            node.Tag = (uint)Level.NodeTags.Floor;
            pathPoints.Add((Vector3)node.position);
            Vector3 v = p.transform.position;
            points.Add(new Vector2(v.x, v.z));
        }

        r.roamPath = CreateRoamNetwork(r, pathPoints).ToArray();

        Rect rect = new Rect(r.transform.position.x, r.transform.position.z, r.Size.x, r.Size.y);
        Voronoi voronoi = new Voronoi(points, null, rect);
        List<LineSegment> tree = voronoi.SpanningTree(span);
        foreach (LineSegment l in tree)
        {
            Vector3 p0 = new Vector3(l.p0.Value.x, 0, l.p0.Value.y);
            Vector3 p1 = new Vector3(l.p1.Value.x, 0, l.p1.Value.y);
            // The spanning tree edges are carved as paths. The carving seeker excludes only Air,
            // so paths cut straight through Wall.
            SetTagPath(p0, p1, (uint)r.layout.spanTag);
        }

        AstarPath.active.FlushWorkItems();
        CreateSpawnPoints(r);
        CreateRoadPoints(r);
        if (r.Id == 0)
            level.playerSpawn = GetPlayerSpawn(r);
        Destroy(seeker.gameObject);
    }

    private GraphNode GetClosestNode(Vector3 pos, Seeker seeker, List<GraphNode> nodes)
    {
        float dist = float.MaxValue;
        GraphNode closestNode = null;
        foreach (GraphNode n in nodes)
        {
            Pathfinding.Path newPath = seeker.StartPath((Vector3)n.position, (Vector3)n.position);
            newPath.Claim(this);
            AstarPath.BlockUntilCalculated(newPath);
            float newDist = newPath.GetTotalLength();
            if (newDist < dist)
            {
                dist = newDist;
                closestNode = n;
            }
            newPath.Release(this);
        }
        return closestNode;
    }

    private List<EnemyPoint> CreateRoamNetwork(Room r, List<Vector3> roamPoints)
    {
        List<EnemyPoint> network = new List<EnemyPoint>();
        foreach (Vector3 point in roamPoints)
        {
            GameObject go = new GameObject("Roam Point");
            go.transform.position = point;
            go.transform.parent = r.transform;
            network.Add(go.AddComponent<EnemyPoint>());
        }

        Rect rect = new Rect(r.transform.position.x, r.transform.position.z, r.Size.x, r.Size.y);
        List<Vector2> points = new List<Vector2>();
        foreach (Vector3 p in roamPoints)
        {
            Vector2 roamPoint = new Vector2(p.x, p.z);
            points.Add(roamPoint);
        }

        Voronoi voronoi = new Voronoi(points, null, rect);
        List<LineSegment> tree = voronoi.SpanningTree(KruskalType.MAXIMUM);
        foreach (LineSegment l in tree)
        {
            Vector3 p0 = new Vector3(l.p0.Value.x, 0, l.p0.Value.y);
            Vector3 p1 = new Vector3(l.p1.Value.x, 0, l.p1.Value.y);
            EnemyPoint ne1 = GetClosestRoamPoint(p0, network);
            EnemyPoint ne2 = GetClosestRoamPoint(p1, network);
            EnemyPoint.Connect(ne1, ne2);
        }
        return network;
    }

    private EnemyPoint GetClosestRoamPoint(Vector3 pos, List<EnemyPoint> network)
    {
        float closestDist = float.MaxValue;
        EnemyPoint closestPoint = null;
        foreach (EnemyPoint p in network)
        {
            float dist = (pos - p.transform.position).sqrMagnitude;
            if (dist < closestDist)
            {
                closestDist = dist;
                closestPoint = p;
            }
        }
        return closestPoint;
    }


    private void CreateSpawnPoints(Room r)
    {
        int mask = 1 << (int)Level.NodeTags.Floor | 1 << (int)Level.NodeTags.Hole;

        List<GraphNode> spawnCandidates = new List<GraphNode>();
        Graph.GetNodes((node) => {
            if ((1 << (int)node.Tag & mask) != 0) r.spawnPoints.Add((Vector3)node.position);
            });
    }

    private void CreateRoadPoints(Room r)
    {
        Seeker seeker = GetSeeker();
        // Create road network
        seeker.traversableTags = 1 << (int)Level.NodeTags.Floor;
        // Get all points where a road or path point is nearby (within a certain distance of anything)
        List<Vector3> roadPositions = new List<Vector3>();
        foreach (RPortal p in r.portals)
        {
            bool hasOtherNearby = false;
            foreach(Room room in Rooms)
            {
                // A portal is shared by both rooms. If the neighbour already routed a road to it,
                // the portal is kept here too, so the roads meet.
                if (room.roadPoints.Contains(p.transform.position))
                {
                    hasOtherNearby = true;
                    break;
                }
            }
            bool isValid = true;
            if (!hasOtherNearby)
            {
                foreach (Vector3 pos in roadPositions)
                {
                    // Other portals within two tiles of one already kept are dropped, so adjacent
                    // portals of the same opening yield one road end.
                    if (Vector3.Distance(p.transform.position, pos) < LevelScale * 2)
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            // Add the position if all is valid
            if (isValid || hasOtherNearby) roadPositions.Add(p.transform.position);
        }
        
        // If there's only one point, add a random point in the room
        if (roadPositions.Count == 1)
        {
            GraphNode n = GetNearestNode(r.transform.position, 1 << (int)Level.NodeTags.Floor);
            if (n != null) roadPositions.Add((Vector3)n.position);
        }

        // Road ends are joined in list order, one segment between each consecutive pair, along
        // Floor-only paths.
        for (int i = 0; i < roadPositions.Count - 1; i++)
        {
            Vector3 pos1 = roadPositions[i];
            Vector3 targetPos = roadPositions[i + 1];
            Pathfinding.Path newPath = seeker.StartPath(pos1, targetPos);
            newPath.Claim(this);
            AstarPath.BlockUntilCalculated(newPath);
            foreach (GraphNode n in newPath.path)
                r.roadPoints.Add((Vector3)n.position);
            // The nearest nodes to both ends are added too, because the path may start or stop off
            // the exact portal node.
            r.roadPoints.Add((Vector3)Graph.GetNearest(pos1).node.position);
            r.roadPoints.Add((Vector3)Graph.GetNearest(targetPos).node.position);
            foreach (Vector3 p in r.roadPoints)
                DebugGizmo.Create(p, 0.25f, Color.magenta, "road", r.transform);
            newPath.Release(this);
        }

        Destroy(seeker.gameObject);
    }

    private void CreateRoamPoints(Room r)
    {
        int mask = 1 << (int)Level.NodeTags.Floor | 1 << (int)Level.NodeTags.Hole;
        
        List<GraphNode> candidates = new List<GraphNode>();
        Graph.GetNodes((node) => {
            if ((1 << (int)node.Tag & mask) != 0) candidates.Add(node);
            });
    }

    private GraphNode GetNearestValidNode(Vector3 pos)
    {
        Pathfinding.NNConstraint nn = new Pathfinding.NNConstraint();
        nn.constrainTags = true;
        nn.tags = 1 << (int)Level.NodeTags.Wall | 1 << (int)Level.NodeTags.Floor;
        return Graph.GetNearest(pos, nn).node;
    }

    private GraphNode GetNearestNode(Vector3 pos, int tags)
    {
        Pathfinding.NNConstraint nn = new Pathfinding.NNConstraint();
        nn.constrainTags = true;
        nn.tags = tags;
        return Graph.GetNearest(pos, nn).node;
    }

    private List<GraphNode> GetArea(Vector3 pos, int size, int mask = -1)
    {
        // The seed node is restricted to Wall or Floor tags, so an area never starts on an Air
        // border node or a Hole.
        GraphNode sourceNode = GetNearestValidNode(pos);
        List<GraphNode> openList = new List<GraphNode>();
        HashSet<GraphNode> closedList = new HashSet<GraphNode>();
        List<GraphNode> validList = new List<GraphNode>();

        openList.Add(sourceNode);

        // This is a random flood fill: the next node is picked at random from the frontier rather
        // than by distance. The result is an irregular blob of up to size nodes. If fewer interior
        // nodes are reachable, it returns fewer.
        while (openList.Count > 0 && validList.Count < size)
        {
            GraphNode node = openList.GetRandomElement();
            openList.Remove(node);
            closedList.Add(node);
            
            int connectionCount = 0;
            node.GetConnections(c => 
            {
                if (!closedList.Contains(c))
                    openList.Add(c);
                connectionCount++;
            });
            
            // Only nodes with all 4 neighbours are tagged, so the Air border ring is never
            // converted. Nodes are still expanded through it. The same node can enter openList
            // more than once, so the loop ends on the size cap or when the frontier empties.
            if (connectionCount == 4)
            {
                if (mask == -1 || ((1 << (int)node.Tag) & mask) != 0)
                    validList.Add(node);
            }
        }
        return validList;
    }

    private void SetTagArea(Vector3 pos, int size, uint tag)
    {
        List<GraphNode> area = GetArea(pos, size);
        foreach (GraphNode n in area)
        {
            n.Tag = tag;
        }
    }

    private void SetTagBlock(Vector3 pos, Vector2 size, uint tag)
    {
        Pathfinding.NNInfoInternal nn = Graph.GetNearest(pos);
        // The block is centred on the nearest node, and size is given in tiles.
        Bounds b = new Bounds((Vector3)nn.node.position, new Vector3(size.x, 1, size.y) * LevelScale);
        List<GraphNode> nodes = Graph.GetNodesInRegion(b);
        foreach (GraphNode n in nodes)
        {
            n.Tag = tag;
        }
    }

    private void SetTagPath(Vector3 from, Vector3 to, uint tag)
    {
        Seeker seeker = GetSeeker();
        Pathfinding.Path newPath = seeker.StartPath(from, to);
        newPath.Claim(this);
        AstarPath.BlockUntilCalculated(newPath);

        foreach (GraphNode p in newPath.path)
            p.Tag = tag;
        newPath.Release(this);

        Pathfinding.NNConstraint nn = new Pathfinding.NNConstraint();
        nn.constrainTags = true;
        // The path can end on a node next to the requested points. Tagging the nearest Wall or
        // Floor node at each end makes sure both endpoints are carved.
        nn.tags = (1 << (int)Level.NodeTags.Wall | 1 << (int)Level.NodeTags.Floor);
        Pathfinding.NNInfoInternal nearestFrom = Graph.GetNearest(from, nn);
        nearestFrom.node.Tag = tag;
        Pathfinding.NNInfoInternal nearestTo = Graph.GetNearest(to, nn);
        nearestTo.node.Tag = tag;
        Destroy(seeker.gameObject);
    }

    private float GetPathDistance(Vector3 from, Vector3 to)
    {
        Seeker seeker = GetSeeker();
        Pathfinding.Path newPath = seeker.StartPath(from, to);
        newPath.Claim(this);
        AstarPath.BlockUntilCalculated(newPath);
        newPath.Release(this);
        Destroy(seeker.gameObject);
        return newPath.GetTotalLength();
    }

    private GraphNode GetDoorNode(Room r)
    {
        List<GraphNode> candidates = new List<GraphNode>();
        Graph.GetNodes((n) => {
            bool isValid = true;
            float connectionCount = 0;
            n.GetConnections(c =>
            {
                if (c.Tag != (uint)Level.NodeTags.Wall)
                    isValid = false;
                connectionCount++;
            });
            // A candidate has exactly 3 neighbours, all of them Wall.
            if (isValid && connectionCount == 3)
                candidates.Add(n);
        });
        return candidates.GetRandomElement();
    }

    private RPortal CreatePortal(Room r1, Room r2, Vector3 pos)
    {
        GameObject go = new GameObject("Portal " + r1.Id + " " + r2.Id);
        RPortal gate = go.AddComponent<RPortal>();
        go.transform.position = pos;
        go.transform.parent = r1.transform;
        go.transform.localScale = Vector3.one * LevelScale;
        AlignPortal(r1, r2, gate);
        r1.portals.Add(gate);
        r2.portals.Add(gate);
        return gate;
    }

    private void AlignPortal(Room r1, Room r2, RPortal p)
    {
        int dir = GetRoomDir(r1, r2);
        Vector3 rot = Vector3.zero;
        switch (dir)
        {
            case 0:
                rot = Vector3.forward;
                break;
            case 1:
                rot = Vector3.back;
                break;
            case 2:
                rot = Vector3.right;
                break;
            case 3:
                rot = Vector3.left;
                break;
        }
        // The portal faces away from r1, towards r2.
        p.transform.rotation = Quaternion.LookRotation(rot, Vector3.up);
    }

    private SceneryNode CreateSceneryNode(Vector3 pos, Room r)
    {
        GameObject go = new GameObject("Scenery Node");
        go.transform.position = pos;
        go.transform.parent = r.transform;
        SceneryNode node = go.AddComponent<SceneryNode>();
        r.sceneryNodes.Add(node);
        return node;
    }
    
    private void CreateSceneryNodes(Room r)
    {
        Graph.GetNodes((node) => {
            GameObject go = new GameObject("Scenery Node");
            go.transform.position = (Vector3)node.position;
            go.transform.parent = r.transform;
            SceneryNode sNode = go.AddComponent<SceneryNode>();
            r.sceneryNodes.Add(sNode);
            switch (node.Tag)
            {
                case (uint)Level.NodeTags.Floor:
                case (uint)Level.NodeTags.Spawn:
                    sNode.info.type = SceneryTypes.Floor;
                    break;
                case (uint)Level.NodeTags.Wall:
                    sNode.info.type = SceneryTypes.Wall;
                    break;
                case (uint)Level.NodeTags.Hole:
                    sNode.info.type = SceneryTypes.Hole;
                    break;
            }
            // Walls touching a walkable tile get a collider. Buried walls get no collider and are
            // lowered to height 1.5.
            if (sNode.info.type == SceneryTypes.Wall)
            {
                if (GetConnectionCount(node, (int)Level.NodeTags.Floor) > 0)
                    sNode.isCollider = true;
                else if (GetConnectionCount(node, (int)Level.NodeTags.Hole) > 0)
                    sNode.isCollider = true;
                else
                    sNode.height = 1.5f;
            }
        });
    }

    private void CreateSceneryNodes(Room r, Vector2Int start, Vector2Int end)
    {
        Graph.GetNodes((node) => {
            GameObject go = new GameObject("Scenery Node");
            go.transform.position = (Vector3)node.position;
            go.transform.parent = r.transform;
            SceneryNode sNode = go.AddComponent<SceneryNode>();
            r.sceneryNodes.Add(sNode);
            switch (node.Tag)
            {
                case (uint)Level.NodeTags.Floor:
                case (uint)Level.NodeTags.Spawn:
                    sNode.info.type = SceneryTypes.Floor;
                    break;
                case (uint)Level.NodeTags.Wall:
                    sNode.info.type = SceneryTypes.Wall;
                    break;
                case (uint)Level.NodeTags.Hole:
                    sNode.info.type = SceneryTypes.Hole;
                    break;
            }
            if (sNode.info.type == SceneryTypes.Wall)
            {
                if (GetConnectionCount(node, (int)Level.NodeTags.Floor) > 0)
                    sNode.isCollider = true;
                else if (GetConnectionCount(node, (int)Level.NodeTags.Hole) > 0)
                    sNode.isCollider = true;
                else
                {
                    float height = 2.5f;
                    // The count does not depend on c, so this gives the same result on every
                    // iteration. The height is 1.5 whenever the node has fewer than 4 wall
                    // neighbours, and 2.5 otherwise.
                    node.GetConnections(c =>
                    {
                        int wallCount = GetConnectionCount(node, (int)Level.NodeTags.Wall);
                        if (wallCount < 4)
                            height = 1.5f;
                    });
                    sNode.height = height;
                }
            }
        });
    }

    private void GenerateScenery(Room r)
    {
        WeightedList<Scenery> wallTable = wallPool.GetTable();
        WeightedList<Scenery> floorTable = floorPool.GetTable();
        WeightedList<Scenery> pillarTable = pillarPool.GetTable();
        WeightedList<Scenery> holeTable = holePool.GetTable();

        WeightedList<Scenery> floorDecalTable = floorDecalPool.GetTable();

        List<SceneryNode> candidateNodes = new List<SceneryNode>(r.sceneryNodes);
        while (candidateNodes.Count > 0)
        {
            SceneryNode node = candidateNodes.GetRandomElement();
            candidateNodes.Remove(node);

            if (node.info.type == SceneryTypes.Hole)
            {
                PlaceScenery(r, node, holeTable);
                // Pieces under holes are dropped to backdropHeight. Random.Range(-1, 1) with ints
                // returns only -1 or 0, so the extra drop is 0 or one unit.
                Vector3 pos = node.transform.position + Vector3.up * backdropHeight + Random.Range(-1, 1) * Vector3.up;
                Quaternion rot = Quaternion.Euler(0, Random.Range(0, 4) * 90, 0);
                Pathfinding.NNInfoInternal nn = Graph.GetNearest(new Vector3(pos.x, 0, pos.z));
                GraphNode targetNode = nn.node;
                int wallCount = GetConnectionCount(targetNode, (int)Level.NodeTags.Wall);
                int floorCount = GetConnectionCount(targetNode, (int)Level.NodeTags.Floor);
                // A hole next to a wall or floor always gets a piece below it. Holes deep inside a
                // hole area get one with a chance of 1 in 8.
                if (wallCount > 0 || floorCount > 0 || RndHelper.Bool(1.0f / 8.0f)) {
                    CreateScenery(wallTable.GetRandomElement(), pos, rot, r.SceneryRoot);
                }
            }
            else if (node.info.type == SceneryTypes.Wall)
            {
                PlaceScenery(r, node, wallTable);
                // Place a floor piece beneath the wall
                Vector3 pos = node.transform.position + FloorOffset;
                Quaternion rot = Quaternion.Euler(0, Random.Range(0, 4) * 90, 0);

                CreateScenery(floorTable.GetRandomElement(), pos, rot, r.SceneryRoot);
            }
            else
            {
                PlaceScenery(r, node, floorTable);
                if (RndHelper.Bool(0.5f))
                    PlaceFloorDecal(r, node, floorDecalTable.GetRandomElement());
            }
        }

        // Round off the edges of the room - do this after creating
        foreach (SceneryNode n in r.sceneryNodes)
        {
            Pathfinding.GraphNode gn = Graph.GetNearest(n.transform.position).node;
            // Pillars go on every wall, on any non-hole tile that touches a hole, and on floor
            // tiles with fewer than 4 neighbours. This rounds off exposed edges.
            if (n.info.type == SceneryTypes.Wall || 
                (n.info.type != SceneryTypes.Hole && GetConnectionCount(gn, (int)Level.NodeTags.Hole) > 0) ||
                (n.info.type == SceneryTypes.Floor && GetConnectionCount(gn) < 4))
            {
                Scenery pillar = pillarTable.GetRandomElement();
                Vector3 pos = n.transform.position + FloorOffset;
                CreateScenery(pillar, pos, Quaternion.identity, r.SceneryRoot);
            }

            if (n.isCollider)
            {
                CreateWallCollider(n.transform.position, r);
            }
            else if (n.info.type == SceneryTypes.Floor)
            {
                CreateFloorCollider(n.transform.position, r);
            }
            else if (n.info.type == SceneryTypes.Hole)
            {
                CreateHoleCollider(n.transform.position, r);
            }
        }
    }

    private void PlaceScenery(Room r, SceneryNode n, WeightedList<Scenery> table)
    {
        WeightedList<SceneryPlacement> validPlacements = new WeightedList<SceneryPlacement>();
        foreach (KeyValuePair<Scenery, WeightedElement<Scenery>> p in table.Elements)
        {
            Vector2Int size = p.Key.size;

            // The half extents are a quarter of the footprint. This keeps the test box inside the
            // footprint, so only the nodes that actually lie under the piece are counted.
            Vector3 extents = new Vector3(size.x, 1, size.y) * LevelScale / 4;

            for (int i = 0; i < 4; i++)
            {
                Quaternion rot = Quaternion.Euler(0, i * 90, 0);
                Vector3 pos = n.transform.position;

                // For an even size, the footprint centre lies between nodes, so the piece is
                // shifted half a tile. The shift is rotated with the piece.
                if (p.Key.size.x % 2 == 0)
                    pos += rot * Vector3.left * LevelScale / 2;
                if (p.Key.size.y % 2 == 0)
                    pos += rot * Vector3.back * LevelScale / 2;
                int count = Physics.OverlapBoxNonAlloc(pos, extents, PhysicsHelper.cBuffers[0], rot, LayerHelper.nodeMask);
                // Every cell under the footprint must hold a node on layer 19, and every one must
                // match the piece's type and be free. An edge, a mixed area or a placed piece
                // rejects this rotation.
                if (count == (size.x * size.y))
                {
                    bool isValid = true;
                    List<SceneryNode> overlaps = new List<SceneryNode>();
                    for (int j = 0; j < count; j++)
                    {
                        Collider hit = PhysicsHelper.cBuffers[0][j];
                        SceneryNode sn = hit.GetComponent<SceneryNode>();
                        if (p.Key.type != sn.info.type || sn.isOccupied)
                        {
                            isValid = false;
                            break;
                        }
                        overlaps.Add(sn);
                    }
                    if (isValid)
                    {
                        SceneryPlacement sp = new SceneryPlacement(p.Key, pos, rot, overlaps);
                        validPlacements.AddItem(sp, p.Value.weight);
                    }
                }
            }
        }

        if (validPlacements.Count > 0)
        {
            SceneryPlacement placement = validPlacements.GetRandomElement();
            Vector3 pos = placement.position + FloorOffset;
            // The piece takes the lowest height of the nodes it covers, so a low interior wall is
            // never raised by a taller neighbour.
            float h = float.MaxValue;
            foreach (SceneryNode node in placement.nodes)
                h = Mathf.Min(h, node.height);
            CreateScenery(placement.prefab, pos, placement.rotation, r.SceneryRoot, h);
            // Mark those nodes as occupied
            foreach (SceneryNode node in placement.nodes)
                node.isOccupied = true;
        }
    }

    private void CreateScenery(Scenery prefab, Vector3 pos, Quaternion rot, Transform parent, float height = 1)
    {
        Scenery scenery = Instantiate(prefab, pos, rot, parent);
        // Pieces are marked static so the batching step can combine them.
        scenery.gameObject.isStatic = true;
        // Only the height is scaled by height, and then the whole piece is scaled to tile size.
        scenery.transform.localScale = Vector3.Scale(scenery.transform.localScale, new Vector3(1, height, 1)) * LevelScale;

        // Do some random offsetting
        if (prefab.type == SceneryTypes.Wall)
        {
            float x = Random.Range(-0.125f, 0.125f);
            float y = Random.Range(-0.125f, 0f);
            float z = Random.Range(-0.125f, 0.125f);
            // Walls are jittered by up to an eighth of a unit and never raised, so the rows do not
            // look uniform.
            scenery.transform.position += new Vector3(x, y, z);
        }
    }

    public void SetupRoomMaterials(Room room, RoomEnvironment env, Color emission)
    {
        Dictionary<Material, List<Material>> newMats = new Dictionary<Material, List<Material>>();
        MeshRenderer[] meshes = room.SceneryRoot.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer m in meshes)
        {
            Scenery s = m.transform.GetComponent<Scenery>();
            // Each source material is copied once into three shades, keyed by the material the
            // renderer had before it is reassigned below. Renderers sharing a material share the
            // copies, which keeps static batching possible.
            if (!newMats.ContainsKey(m.sharedMaterial))
            {
                List<Material> mats = new List<Material>();

                for (int i = 0; i < 3; i++)
                {
                    Material mat = new Material(m.sharedMaterial);
                    Color paint = env.materialColors[0];

                    // Walls and pillars start at half the base paint. Their three shades are
                    // therefore 0.5, 0.375 and 0.25 of it, against 1, 0.75 and 0.5 for other
                    // scenery.
                    if (s.type == SceneryTypes.Wall || s.type == SceneryTypes.Pillar)
                        paint *= 0.5f;
                    switch (i)
                    {
                        case 0:
                            paint *= 1;
                            break;
                        case 1:
                            paint *= 0.75f;
                            break;
                        case 2:
                            paint *= 0.5f;
                            break;

                    }
                    // Pillars glow three times as strongly as other scenery.
                    float ex = s.type == SceneryTypes.Pillar ? 1.5f : 0.5f;
                    mat.SetColor(ShaderHelper.Team0ColorID, paint);
                    mat.SetColor(ShaderHelper.Team1ColorID, env.materialColors[1]);
                    mat.SetColor(ShaderHelper.Team2ColorID, env.materialColors[2]);
                    mat.SetColor(ShaderHelper.Team3ColorID, env.materialColors[3]);
                    mat.SetColor(ShaderHelper.EmissionColorID, emission * ex);
                    mats.Add(mat);
                }
                newMats.Add(m.sharedMaterial, mats);
            }

            GraphNode n = Graph.GetNearest(m.transform.position).node;
            if (room.roadPoints.Contains((Vector3)n.position) && s.type == SceneryTypes.Floor)
            {
                m.sharedMaterial = newMats[m.sharedMaterial][0];
            }
            else
            {
                int mi;
                Vector3 pos = m.transform.position;
                // PerlinNoise returns roughly 0..1, so adding 1 and rounding picks variant 1 or 2.
                // For example, 0.3 becomes 1.3 and picks 1, and 0.7 becomes 1.7 and picks 2.
                // Variant 0 is kept for floor tiles on the road, so roads read as the brightest
                // surface.
                mi = Mathf.RoundToInt(Mathf.PerlinNoise(pos.x, m.transform.position.z) + 1);
                m.sharedMaterial = newMats[m.sharedMaterial][mi];
            }
        }
    }

    private void CreateWallCollider(Vector3 pos, Room r)
    {
        GameObject go = new GameObject("Wall Collider");
        go.transform.position = pos;
        go.layer = LayerHelper.level;
        go.transform.localScale = Vector3.one * LevelScale;
        go.transform.parent = r.ColliderRoot.transform;
        BoxCollider b = go.AddComponent<BoxCollider>();
    }

    private void CreateFloorCollider(Vector3 pos, Room r)
    {
        GameObject go = new GameObject("Floor Collider");
        go.transform.position = pos + FloorOffset;
        // Layer 14 is the layer the navigation raycast reads. The Scenery component gives the
        // raycast the Floor or Hole type.
        go.layer = LayerHelper.floor;
        go.transform.localScale = new Vector3(1, 0.01f, 1) * LevelScale;
        go.transform.parent = r.ColliderRoot.transform;
        Scenery s = go.AddComponent<Scenery>();
        s.type = SceneryTypes.Floor;
        BoxCollider b = go.AddComponent<BoxCollider>();
    }

    private void CreateHoleCollider(Vector3 pos, Room r)
    {
        GameObject go = new GameObject("Hole Collider");
        go.transform.position = pos + FloorOffset;
        go.layer = LayerHelper.floor;
        go.transform.localScale = new Vector3(1, 0.01f, 1) * LevelScale;
        go.transform.parent = r.ColliderRoot.transform;
        Scenery s = go.AddComponent<Scenery>();
        s.type = SceneryTypes.Hole;
        BoxCollider b = go.AddComponent<BoxCollider>();
        // The hole collider is a trigger, so it is seen by queries but does not block movement.
        b.isTrigger = true;
    }

    private void PlaceFloorDecal(Room r, SceneryNode n, Scenery prefab)
    {
        float decRatio = RndHelper.Mod(0.5f);
        Bounds decBounds = prefab.GetComponentInChildren<MeshRenderer>().bounds;
        float dec = Mathf.Max(decBounds.extents.x, decBounds.extents.z) * decRatio;
        // mag is how far the decal can move and still stay inside its tile. When the scaled decal
        // is wider than half a tile, it is not placed.
        float mag = LevelScale / 2 - dec;
        if (mag >= 0)
        {
            float randX = Random.Range(-mag, mag);
            float randZ = Random.Range(-mag, mag);
            Vector3 pos = n.transform.position + new Vector3(randX, FloorHeight, randZ);
            Quaternion rot = Quaternion.Euler(0, Random.Range(0, 4) * 90, 0);
            Scenery s = Instantiate(prefab, pos, rot, r.SceneryRoot.transform);
            // Decals are sized by RndHelper.Mod(0.5f). The same factor limits their offset above.
            s.transform.localScale *= decRatio;
            s.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", level.environment.atmosphere.fogColor.Normalize());
        }
    }

    private GameObject CreateWallLightDecal(Room r, Vector3 pos, Vector3 dir)
    {
        Scenery prefab = wallLightDecalPool.GetTable().GetRandomElement();
        float decRatio = RndHelper.Mod(0.25f);
        Quaternion rot = Quaternion.LookRotation(dir);
        Scenery s = Instantiate(prefab, pos, rot, r.transform);
        s.transform.localScale *= decRatio;
        s.GetComponent<MeshRenderer>().material.SetColor(ShaderHelper.EmissionColorID, r.lightColor);
        return s.gameObject;
    }
    
    private void PlaceTreasure()
    {

    }

    public static int GetRoomRotation(Room room)
    {
        return GetRoomRotation(room.transform.eulerAngles.y);
    }

    public static int GetRoomRotation(float yRotation)
    {
        // The angle is rounded and made positive. Only exact 0 and 180 count as unrotated, so 90
        // and 270 swap width and height.
        int rotation = Mathf.RoundToInt(yRotation);
        rotation = Mathf.Abs(rotation);
        return rotation;
    }

    private float GetRoomWidth(Room room, int dirIndex)
    {
        return GetRoomWidth(room.Size, room.transform.eulerAngles.y, dirIndex);
    }

    private float GetRoomWidth(Vector2 roomSize, float yRotation, int dirIndex)
    {
        // Get rotation as one of the four possibilities
        int rot = GetRoomRotation(yRotation);
        float width = 0;
        // Rotations 180 and 0 are the same
        if (dirIndex <= 1)
        {
            if (rot == 0 || rot == 180)
                width = roomSize.x;
            else
                width = roomSize.y;
        }
        else
        {
            if (rot == 0 || rot == 180)
                width = roomSize.y;
            else
                width = roomSize.x;
        }
        return width;
    }

    private float GetRoomHeight(Room room, int dirIndex)
    {
        return GetRoomHeight(room.Size, room.transform.eulerAngles.y, dirIndex);
    }

    private float GetRoomHeight(Vector2 roomSize, float yRotation, int dirIndex)
    {
        // Get rotation as one of the four possibilities
        int rot = GetRoomRotation(yRotation);
        float height = 0;
        // Rotations 180 and 0 are the same
        if (dirIndex <= 1)
        {
            if (rot == 0 || rot == 180)
                height = roomSize.y;
            else
                height = roomSize.x;
        }
        else
        {
            if (rot == 0 || rot == 180)
                height = roomSize.x;
            else
                height = roomSize.y;
        }
        return height;
    }

    private Vector2 GetRoomBorderOffset(Room room, int dirIndex, bool debug)
    {
        // Get directional unit vector based on direction
        Vector2 dirUnit = Vector2.zero;
        switch (dirIndex)
        {
            case 0:
                dirUnit = Vector2.right;
                break;
            case 1:
                dirUnit = Vector2.left;
                break;
            case 2:
                dirUnit = Vector2.up;
                break;
            case 3:
                dirUnit = Vector2.down;
                break;
        }
        // Calculate offset of this side from the center of the previous room
        Vector2 borderOffset = Vector2.zero;
        // Offsets the point by half the width to set the point to the edge of the room
        float prevWidth = GetRoomWidth(room, dirIndex);
        borderOffset = dirUnit * prevWidth / 2;
        if (debug)
        {
            DebugGizmo gizmo = DebugGizmo.Create(RoomOffsetToWorldPosition(room, borderOffset), 1, Color.blue, "Border Offset", null);
            gizmo.transform.parent = room.transform;
        }
        return borderOffset;
    }

    private List<RoomOffset> GetBorderOffsets(Room prevRoom, Vector2 roomSize, Vector2 borderOffset, int dirIndex, bool debug)
    {
        // Get directional unit vector based on direction
        Vector2 dirUnit = Vector2.zero;
        switch (dirIndex)
        {
            case 0:
                dirUnit = Vector2.up;
                break;
            case 1:
                dirUnit = Vector2.down;
                break;
            case 2:
                dirUnit = Vector2.right;
                break;
            case 3:
                dirUnit = Vector2.left;
                break;
        }
        // Iterate through both directions going out from center
        // i == 0 is one direction, i == 1 is the other direction
        List<RoomOffset> offsets = new List<RoomOffset>();
        for (int i = 0; i < 2; i++)
        {
            // Flip a coin to randomly generate one rotation or the other
            int rot = 0;
            if (i == 0) rot = RndHelper.Bool() ? 0 : 180;
            else if (i == 1) rot = RndHelper.Bool() ? 90 : 270;

            // Length of all overlapping segments on this vector to be determined
            float prevWidth = GetRoomHeight(prevRoom, dirIndex);
            float nextWidth = GetRoomHeight(roomSize, rot, dirIndex);
            // Five tiles are held back from the combined length. For example, heights 6 and 4 give
            // 5 slide positions.
            int overlaps = (int)(prevWidth + nextWidth - 5);
            bool isEvenX1 = prevWidth % 2f == 0;
            bool isEvenX2 = nextWidth % 2f == 0;
            // Increment along the negative direction to find first overlap vector
            for (int j = 0; j < overlaps; j++)
            {
                Vector2 overlap = borderOffset;
                // Move back until i = 0 is the first valid overlap vector
                overlap -= dirUnit * overlaps / 2;
                // Then increment to the current one
                overlap += dirUnit * j;
                if (isEvenX1 == false && isEvenX2 == false) {
                    overlap += dirUnit / 2;
                }
                else if (isEvenX1 == false && isEvenX2 != false == true) {
                    overlap += dirUnit / 2;
                }
                else if (isEvenX1 != false == true && isEvenX2 == false) {
                    overlap += dirUnit / 2;
                }
                else if (isEvenX1 != false == true) {
                    if (isEvenX2 != false == true) {
                        overlap += dirUnit / 2;
                    }
                }
                // Create room offset object listing the position and rotation of the overlap
                RoomOffset offset = new RoomOffset();
                offset.position = overlap;
                offset.rotation = rot;
                offsets.Add(offset);

                // Debug
                if (debug)
                {
                    Color c = i == 0 ? Color.yellow : Color.magenta;
                    Vector2 dir = Vector2.zero;
                    switch (dirIndex)
                    {
                        case 0:
                            dir = Vector2.right;
                            break;
                        case 1:
                            dir = Vector2.left;
                            break;
                        case 2:
                            dir = Vector2.up;
                            break;
                        case 3:
                            dir = Vector2.down;
                            break;
                    }
                    Vector2 pos = i == 0 ? overlap : overlap + dir / 2;
                    DebugGizmo gizmo = DebugGizmo.Create(RoomOffsetToWorldPosition(prevRoom, pos), 1, c, "Border Offset", null);
                    gizmo.transform.parent = prevRoom.transform;
                }
            }
        }
        return offsets;
    }

    private List<RoomOffset> GetRoomOffsets(Room prevRoom, List<RoomOffset> borderOffsets, Vector2 roomSize, int dirIndex, bool debug)
    {
        // Get directional unit vector based on direction
        Vector2 dirUnit = Vector2.zero;
        switch (dirIndex)
        {
            case 0:
                dirUnit = Vector2.right;
                break;
            case 1:
                dirUnit = Vector2.left;
                break;
            case 2:
                dirUnit = Vector2.up;
                break;
            case 3:
                dirUnit = Vector2.down;
                break;
        }
        List<RoomOffset> newOffsets = new List<RoomOffset>();
        foreach (RoomOffset offset in borderOffsets)
        {
            RoomOffset newOffset = offset;
            float width = GetRoomWidth(roomSize, offset.rotation, dirIndex);
            newOffset.position += dirUnit * width / 2;
            newOffsets.Add(newOffset);

            if (debug)
            {
                DebugGizmo gizmo = DebugGizmo.Create(RoomOffsetToWorldPosition(prevRoom, newOffset.position), 1, Color.cyan, "Room Offset", null);
                gizmo.transform.parent = prevRoom.transform;
            }
        }
        return newOffsets;
    }

    private RoomPlacement GetRoomPlacement(Room prevRoom, Room nextRoom, RPortal exit, RPortal entrance)
    {
        RoomPlacement placement = new RoomPlacement();
        // The entrance's local rotation is undone and the room is turned 180 degrees, so the
        // entrance faces the exit.
        placement.rotation = exit.transform.rotation * Quaternion.Inverse(entrance.transform.localRotation) * Quaternion.Euler(0, 180, 0);
        placement.position = exit.transform.position +
            placement.rotation * (nextRoom.transform.position - entrance.transform.position);
        placement.position.Set(placement.position.x, FloorHeight, placement.position.z);
        placement.from = exit;
        placement.to = entrance;

        Vector3 extents = new Vector3(nextRoom.Size.x * LevelScale / 2, LevelScale, nextRoom.Size.y * LevelScale / 2);

        bool validSpot = true;
        // Cancel overlap checking all together
        if (placement.position.magnitude + (Mathf.Max(nextRoom.Size.x * LevelScale, nextRoom.Size.y * LevelScale)) > maxLevelSize)
        {
            validSpot = false;
        }
        else {
            int count = Physics.OverlapBoxNonAlloc(placement.position, extents, PhysicsHelper.cBuffers[0], placement.rotation, LayerHelper.roomMask);
            for (int i = 0; i < count; i++)
            {
                Collider col = PhysicsHelper.cBuffers[0][i];
                // The two rooms being joined may overlap themselves. Any other room rejects the
                // placement.
                if (col.gameObject != prevRoom.gameObject && col.gameObject != nextRoom.gameObject)
                {
                    validSpot = false;
                    break;
                }
            }
        }
        if (validSpot)
            return placement;
        return null;
    }

    private Vector3 RoomOffsetToWorldPosition(Room room, Vector2 offset)
    {
        Vector3 worldOffset = new Vector3(offset.x, 0, offset.y);
        worldOffset = room.transform.position + worldOffset * LevelScale;
        return worldOffset;
    }

    private void UndoRoom()
    {
        Room room = Rooms[Rooms.Count - 1];
        Rooms.RemoveAt(Rooms.Count - 1);
        Destroy(room.gameObject);
    }

    private Room CreateRoom(Room prefab)
    {
        Room room = Instantiate(prefab, FloorOffset, Quaternion.identity, level.roomRoot);
        room.transform.localScale *= LevelScale;
        room.enabled = false;
        room.Id = Rooms.Count;
        room.roomEnv = level.environment.roomEnv;
        Rooms.Add(room);
        // Disable for now, we'll move this to a gizmo thing later
        room.gameObject.layer = LayerHelper.room;
        room.name = "Room " + Rooms.Count;
        return room;
    }

    private void ResetGenerationProgress()
    {
        lastProgressValue = 0;
    }

    private void UpdateGenerationProgress(float progress)
    {
        progress += Random.Range(0.0f, 0.05f);
        // Reported progress only moves forward, by at least one percent per call. For example,
        // after 0.6 a call with 0.5 reports 0.61. The jitter above is capped at 1.0.
        progress = Mathf.Clamp(progress, lastProgressValue + 0.01f, 1.0f);
        lastProgressValue = progress;
        onGenerationProgress(Mathf.RoundToInt(progress * 100));
    }

    private void CreateLights(Room r)
    {
        List<Vector3> lightPos = new List<Vector3>();
        List<Vector3> lightDir = new List<Vector3>();
        // Calculate where the lights can be placed
        Graph.GetNodes(new Action<GraphNode>((n) => {
            if (n.Tag == (uint)Level.NodeTags.Floor || n.Tag == (uint)Level.NodeTags.Hole)
            {
                n.GetConnections(new Action<GraphNode>((c) => {
                    if (c.Tag == (uint)Level.NodeTags.Wall || c.Tag == (uint)Level.NodeTags.Air)
                    {
                        // dir is half the step to the neighbouring node, so the light sits on the
                        // shared edge between the walkable tile and the wall or air tile. It faces
                        // back into the room.
                        Vector3 dir = ((Vector3)c.position - (Vector3)n.position) / 2;
                        Vector3 pos = (Vector3)n.position + dir - dir.normalized / 2;
                        pos.Set(pos.x, 0, pos.z);
                        Vector3 prefabPos = (Vector3)n.position + dir + Vector3.down * 0.275f;
                        // Two walkable nodes can share the same edge point, so positions are
                        // deduplicated.
                        if (!lightPos.Contains(prefabPos))
                        {
                            lightPos.Add(prefabPos);
                            lightDir.Add(-dir.normalized);
                        }
                    }
                }));
            }
        }));

        // lightCount is fractional, and the loop runs while i is below it, so it rounds up. For
        // example, 7 spots gives 1.05, which makes 2 lights.
        float lightCount = lightPos.Count * 0.15f;
        for (int i = 0; i < lightCount; i++)
        {
            int index = Random.Range(0, lightPos.Count);
            Greeble gear = Greeble.Create(lightPos[index], lightDir[index], r.transform);
            GameObject lightDecal = CreateWallLightDecal(r, lightPos[index], lightDir[index]);
            Material mat = lightDecal.GetComponent<MeshRenderer>().material;
            lightDecal.transform.parent = gear.transform;
            Vector3 glowPos = lightDecal.transform.GetChild(0).transform.position;
            Lamp lamp = Lamp.Create(glowPos, lightDecal.transform.rotation, gear.transform, r.lightColor, mat, level.environment.roomEnv);
            // We already created the light, so remove it from possible positions
            lightPos.RemoveAt(index);
            lightDir.RemoveAt(index);
        }
    }

    private void CreateForcefields(Room r)
    {
        if (!r.layout.forcefield) return;

        // Iterate through all the nodes in all found groups between the two rooms
        // Make sure to only spawn the same forcefield groups once between two rooms
        foreach (KeyValuePair<Room, List<RPortal>> g in r.portalGroups)
        {
            // Groups are stored on both rooms, keyed by the other room's Id. When the neighbouring
            // room is processed later, it finds the key and does not build a second set at the
            // same portals. The same rule applies to firewalls, doors and barricades.
            if (!r.forcefieldGroups.ContainsKey(g.Key.Id))
            {
                List<Forcefield> fieldGroup = new List<Forcefield>();
                List<RPortal> o1 = OrderPortalGroup(g.Value);
                // Split up the portals into connecting rectangles
                List<List<RPortal>> groups = GroupPortals(g.Value);
                // Iteratate through the two ends of each rectangle
                foreach (List<RPortal> group in groups)
                {
                    // Calculate the left point along the right start for the first forcefield
                    List<RPortal> o = OrderPortalGroup(group);
                    Vector3 field1 = o[0].transform.position;
                    // The group is ordered from its corner, so o[0] and the last entry are the two
                    // ends of the run. Each end is pushed outward half a tile so the field covers
                    // the full opening.
                    Vector3 field2 = o[Mathf.Max(0, o.Count - 1)].transform.position;
                    // If a forcefield segment is greater than a 1x1, then use the center of the portal
                    if (o.Count > 1)
                        field1 += (field1 - field2).normalized * LevelScale / 2;
                    else
                        field1 += -o[0].transform.right * LevelScale / 2;

                    // Calculate the left point along the left start for the other end
                    Vector3 field3 = o.Last().transform.position;
                    Vector3 field4 = o[Mathf.Max(0, o.Count - 2)].transform.position;
                    // If a forcefield segment is greater than a 1x1, then use the center of the portal
                    if (o.Count > 1)
                        field3 += (field3 - field4).normalized * LevelScale / 2;
                    else
                        field3 += o[0].transform.right * LevelScale / 2;

                    // Create forcefield
                    Color c = Colors.Objective[Composer.Level.forcefieldGroups.Count].Color;
                    Forcefield fg = Forcefield.Create(field1, field3, r.transform, level.environment.roomEnv, c);
                    fieldGroup.Add(fg);
                }
                // Add group to room map
                r.forcefieldGroups.Add(g.Key.Id, fieldGroup);
                g.Key.forcefieldGroups.Add(r.Id, fieldGroup);
                level.forcefieldGroups.Add(fieldGroup);
            }
        }
    }

    private void CreateFirewalls(Room r)
    {
        if (!r.layout.firewall) return;

        // Iterate through all the nodes in all found groups between the two rooms
        // Make sure to only spawn the same firewall groups once between two rooms
        foreach (KeyValuePair<Room, List<RPortal>> g in r.portalGroups)
        {
            if (!r.firewallGroups.ContainsKey(g.Key.Id))
            {
                List<Firewall> fieldGroup = new List<Firewall>();

                List<RPortal> o1 = OrderPortalGroup(g.Value);
                List<List<RPortal>> groups = GroupPortals(g.Value);
                foreach (List<RPortal> group in groups)
                {
                    List<RPortal> o = OrderPortalGroup(group);
                    Vector3 field1 = o[0].transform.position;
                    Vector3 field2 = o[Mathf.Max(0, o.Count - 1)].transform.position;
                    if (o.Count > 1)
                        field1 += (field1 - field2).normalized * LevelScale / 2;
                    else
                        field1 += -o[0].transform.right * LevelScale / 2;

                    Vector3 field3 = o.Last().transform.position;
                    Vector3 field4 = o[Mathf.Max(0, o.Count - 2)].transform.position;
                    if (o.Count > 1)
                        field3 += (field3 - field4).normalized * LevelScale / 2;
                    else
                        field3 += o[0].transform.right * LevelScale / 2;

                    // The colour is indexed by the force field group count, not the firewall group
                    // count. The two kinds therefore share one colour sequence.
                    Color c = Colors.Objective[Composer.Level.forcefieldGroups.Count].Color;
                    Firewall fg = Firewall.Create(field1, field3, r.transform, level.environment.roomEnv, c, r.layout.weapon, r.layout.firingData);
                    fieldGroup.Add(fg);
                }

                r.firewallGroups.Add(g.Key.Id, fieldGroup);
                g.Key.firewallGroups.Add(r.Id, fieldGroup);
                level.firewallGroups.Add(fieldGroup);
            }
        }

    }

    private void CreateDoors(Room r)
    {
        // Create door groups
        if (!r.layout.door) return;

        // Create a shared prefab
        foreach (KeyValuePair<Room, List<RPortal>> g in r.portalGroups)
        {
            if (!r.doorGroups.ContainsKey(g.Key.Id))
            {
                GameObject prefab = doorPool.GetTable().GetRandomElement().gameObject;
                List<Door> group = new List<Door>();
                Color c = Colors.Objective[Composer.Level.doorGroups.Count].Color;
                foreach (RPortal o in g.Value)
                {
                    Vector3 pos = new Vector3(o.transform.position.x, FloorHeight, o.transform.position.z);
                    Door d = Door.Create(pos, o.transform.rotation, r.transform, prefab, level.environment.roomEnv);
                    d.SetColor(c);
                    group.Add(d);
                }
                r.doorGroups.Add(g.Key.Id, group);
                g.Key.doorGroups.Add(r.Id, group);
                level.doorGroups.Add(group);
            }
        }
    }

    private void CreateAlarms(Room r)
    {
        if (r.layout.enterAlarm)
        {
            // Alarms read doorGroups, so CreateDoors must run earlier in ProceduralLevel. A room
            // without doors gets no alarms.
            foreach (KeyValuePair<int, List<Door>> g in r.doorGroups)
            {
                Door d = g.Value.GetRandomElement();
                Vector3 pos = d.transform.position + d.transform.forward * LevelScale / 2;
                // This works because room Id is the room's index in Rooms: Id is set to the list
                // count just before the room is appended. The enter alarm sits on the door's
                // forward side and reports for the neighbouring room.
                Alarm a = Alarm.Create(pos, Rooms[g.Key]);
                foreach (Door o in g.Value)
                    o.Open();
            }
        }
        if (r.layout.exitAlarm)
        {
            foreach (KeyValuePair<int, List<Door>> g in r.doorGroups)
            {
                Door d = g.Value.GetRandomElement();
                // The exit alarm sits on the opposite side of the same door and reports for this
                // room.
                Vector3 pos = d.transform.position - d.transform.forward * LevelScale / 2;
                Alarm a = Alarm.Create(pos, r);
                foreach (Door o in g.Value)
                    o.Open();
            }
        }
    }

    private void CreateReflectionProbes(Room r)
    {
        Seeker seeker = GetSeeker();

        float probeRatio = 0.175f;

        // Candidate nodes for probe positions
        List<GraphNode> candidates = GetNodes(1 << (int)Level.NodeTags.Floor | 1 << (int)Level.NodeTags.Hole);
        List<GraphNode> chosenNodes = new List<GraphNode>();

        // Select a number of nodes that are furthest from each other
        int probeCount = Mathf.CeilToInt(candidates.Count * probeRatio);
        for (int i = 0; i < probeCount; i++)
        {
            GraphNode chosen = null;
            float longestDistance = float.MinValue;
            foreach (GraphNode n in candidates)
            {
                // Find the distance between this graph node and all chosen nodes
                float totalDist = 0;
                foreach (GraphNode chosenN in chosenNodes)
                {
                    Pathfinding.Path newPath = seeker.StartPath((Vector3)n.position, (Vector3)chosenN.position);
                    newPath.Claim(this);
                    AstarPath.BlockUntilCalculated(newPath);
                    totalDist += newPath.GetTotalLength();
                    newPath.Release(this);
                }
                // If total distance is longer than the longest distance, make this node the current candidate
                if (totalDist > longestDistance)
                {
                    longestDistance = totalDist;
                    chosen = n;
                }
            }
            // Add this point to the chosen nodes, and remove from candidates, then start over to find next chosen candidate
            candidates.Remove(chosen);
            chosenNodes.Add(chosen);
            // The probe box width is LevelScale / 0.175 * 0.75, about 4.3 tiles. Neighbouring
            // probes therefore overlap and blend across their 25% blend distance.
            CreateRoomReflectionProbe((Vector3)chosen.position, r, LevelScale / probeRatio * 0.75f);
        }

        Destroy(seeker.gameObject);
    }

    private void CreateRoomGraph()
    {
        // Create graph asset
        Graph graph = ScriptableObject.CreateInstance<Graph>();
        // Create nodes and tie them to rooms
        foreach(Room r in Rooms)
        {
            GameObject go = new GameObject("Node");
            go.transform.parent = r.transform;
            go.transform.position = r.transform.position;
            Node node = go.AddComponent<Node>();
            r.node = node;
            node.Room = r;
            graph.AddNode(node);
        }
        // Create connections
        foreach (Room r in Rooms)
        {
            foreach (KeyValuePair<Room, RoomConnection> rc in r.connections)
            {
                r.node.ConnectTo(rc.Key.node);
            }
        }
        level.roomGraph = graph;
    }

    // Orders the portals and splits them into groups of neighbouring portals
    private List<List<RPortal>> GroupPortals(List<RPortal> portals)
    {
        portals = OrderPortalGroup(portals);

        List<List<RPortal>> groups = new List<List<RPortal>>();
        List<RPortal> searchedPortals = new List<RPortal>();
        // Begin searching portals
        foreach (RPortal cp in portals)
        {
            // Skip portal if it has been searched
            if (searchedPortals.Contains(cp)) continue;
            // Add portal to searched list
            searchedPortals.Add(cp);
            // Add portal to grouping and iterate through portals to locate all valid children
            List<RPortal> group = new List<RPortal>();
            group.Add(cp);
            foreach (RPortal p in portals)
            {
                if (!searchedPortals.Contains(p))
                {
                    foreach (RPortal g in group)
                    {
                        // Portals closer than 1.5 tiles are neighbours. Because the list is
                        // ordered from the corner, one pass gathers each contiguous run.
                        if (Vector3.Distance(g.transform.position, p.transform.position) < LevelScale * 1.5f)
                        {
                            group.Add(p);
                            searchedPortals.Add(p);
                            break;
                        }
                    }
                }
            }
            groups.Add(group);
        }
        return groups;
    }

    // Orders the portals such that the "first" portal in the ordered list is the corner portal of the group
    private List<RPortal> OrderPortalGroup(List<RPortal> portalGroup)
    {
        // Find "corner" portal within group
        // While a valid child group, a child group may start on the wrong portal
        // We want to ensure the corner portal is found, or we may receive changing groups each iteration over the
        // group itself
        RPortal corner = null;
        // The corner is the first portal with all others on one side of its local x axis. Starting
        // from the corner makes the distance order stable for a straight run.
        foreach (RPortal p in portalGroup)
        {
            bool isValidCorner = true;
            float dir = 0;
            foreach (RPortal o in portalGroup)
            {
                if (o != p)
                {
                    // Find the local position of potential corner relative to all other portals
                    // If another portal lies on the opposite side, this one is not a corner
                    Vector3 pos = p.transform.InverseTransformPoint(o.transform.position);
                    if (dir == 0) dir = pos.x;
                    else if ((dir > 0 && pos.x < 0) || (dir < 0 && pos.x > 0))
                    {
                        isValidCorner = false;
                        break;
                    }
                }
            }
            if (isValidCorner)
            {
                corner = p;
                break;
            }
        }

        // Order by distance from corner
        List<RPortal> o1 = portalGroup.OrderBy(x =>
            Vector3.Distance(x.transform.position, corner.transform.position)).ToList();

        // Rename portals in order
        for (int i = 0; i < o1.Count; i++)
        {
            // Portals are renamed by their position in the order. This runs on every call.
            o1[i].name = "P" + i;
        }
        return o1;
    }

    private void CreateBarricades(Room r)
    {
        // Places a barricade at each portal between two rooms, facing the direction of the portal itself.

        if (!r.layout.barricade) return;

        // Iterate through all the portals in all found groups between the two rooms
        // Make sure to only spawn the same barricade groups once between two rooms
        foreach (KeyValuePair<Room, List<RPortal>> g in r.portalGroups)
        {
            if (!r.barricadeGroups.ContainsKey(g.Key.Id))
            {
                List<Barricade> barriades = new List<Barricade>();

                foreach (RPortal p in g.Value)
                {
                    // Locate barricade position
                    Vector3 pos = new Vector3(p.transform.position.x, FloorHeight, p.transform.position.z);
                    Quaternion rot = p.transform.rotation;
                    // Create barricade
                    Color c = Colors.Objective[level.barricadeGroups.Count].Color;
                    Barricade b = Barricade.Create(pos, rot, r.transform, level.environment.roomEnv, c);
                    barriades.Add(b);
                    r.barricades.Add(b);
                    g.Key.barricades.Add(b);
                }

                // Store the group on both rooms, keyed by the id of the other room
                r.barricadeGroups.Add(g.Key.Id, barriades);
                g.Key.barricadeGroups.Add(r.Id, barriades);
                level.barricadeGroups.Add(barriades);
            }
        }

    }

    private void CreateBackdropScenery()
    {
        List<Scenery> surroundables = new List<Scenery>();
        foreach (KeyValuePair<Scenery, WeightedElement<Scenery>> o in wallPool.GetTable().Elements)
        {
            surroundables.Add(o.Key);
        }

        backdropMaterial.SetColor("_Paint", level.environment.roomEnv.materialColors[2]);
        foreach (Room r in Rooms)
        {
            // Every room is ringed with wall pieces, using its longer side as the size.
            Backdrop.Surround(r.transform, Mathf.Max(r.Size.x, r.Size.y), surroundables, backdropMaterial);
        }

        if (level.environment.backdrop)
        {
            // Protect the environment if player flies outside gameplay area
            backdrop = Instantiate(level.environment.backdrop, Vector3.up * backdropHeight, Quaternion.identity);
        }
    }
}
