/*
 * Rooms of a generated level: each Room tracks the entities inside it, its links to neighbouring
 * rooms and its doors, forcefields, barricades and teleports, and answers path and reachability
 * questions over that graph. Awake builds the scenery and collider roots; Init then adds three
 * nested RoomCuller trigger boxes whose PlayerEntered and PlayerExited events switch lighting,
 * entity sleep, scenery and backdrop state in bands by distance from the room. GetPath and
 * IsRoomAccesible share static work collections, so one must finish before the other starts, and
 * GetPath looks rooms up by id as a list index. The smaller types hold data, draw editor gizmos,
 * spawn scenery and recolour materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Room : MonoBehaviour
{
    public int Id
    {
        get { return _id; }
        set { _id = value; }
    }
    /// <summary>
    /// Static scratch list shared by every Room; GetRandomPlayer clears it on each call, so its
    /// contents only mean something until the next call from any room.
    /// </summary>
    private static List<Ship> shipBuffer = new List<Ship>(16);

    /// <summary>
    /// True as soon as one ship in LocalEntities has a team other than sourceTeam; the Unity bool
    /// test on ship skips entities that are not ships and ships already destroyed. An empty room
    /// gives false.
    /// </summary>
    public bool ContainsEnemy(short sourceTeam)
    {
        foreach (var entity in LocalEntities)
        {
            var ship = entity as Ship;
            if (ship && (ship.Team != sourceTeam))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same scan as ContainsEnemy, but it matches on ship class instead of team, so a player ship
    /// on any team counts.
    /// </summary>
    public bool ContainsPlayer
    {
        get
        {
            foreach (var entity in LocalEntities)
            {
                var ship = entity as Ship;
                if (ship && ship.ShipClass == ShipClasses.Player)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public Color lightColor;
    [HideInInspector] public Node node;
    public List<Vector3> spawnPoints = new List<Vector3>();
    public HashSet<Vector3> roadPoints = new HashSet<Vector3>();
    [HideInInspector] public List<SceneryNode> sceneryNodes = new List<SceneryNode>();
    [Header("Placement"), Range(0, 1)]
    public float roofChance;
    [HideInInspector] public List<RPortal> portals = new List<RPortal>();
    public RPortal curPortal;
    public RPortal[] Portals
    {
        get { return GetComponentsInChildren<RPortal>(); }
    }
    public RoomLayout layout;
    private Light[] lights;
    private Roof[] roofs;
    public Roof[] Roofs
    {
        get { return roofs; }
    }
    public RoomEnvironment roomEnv;
    public bool isTriggered;
    private bool isSleeping;
    private bool isBackdropCulled, isRoomCulled, isLightingCulled;
    public Vector2Int tileSize;
    [SerializeField] private GameObject roamPathRoot;
    [HideInInspector] public EnemyPoint[] roamPath;

    private RoomCuller nearCuller, midCuller, farCuller;

    public Room prevRoom;

    public List<Room> nextRooms = new List<Room>();
    public Dictionary<Room, RoomConnection> connections = new Dictionary<Room, RoomConnection>();
    public Dictionary<Room, Node> connectionNodes = new Dictionary<Room, Node>();
    private Dictionary<RoomConnection, Dictionary<RoomConnection, float>> connectionDistances = new Dictionary<RoomConnection, Dictionary<RoomConnection, float>>();

    public bool IsDiscovered { get; private set; }

    public List<ReflectionProbe> reflectionProbes = new List<ReflectionProbe>();

    public Dictionary<int, List<Forcefield>> forcefieldGroups = new Dictionary<int, List<Forcefield>>();
    public Dictionary<int, List<Firewall>> firewallGroups = new Dictionary<int, List<Firewall>>();
    public Dictionary<int, List<Door>> doorGroups = new Dictionary<int, List<Door>>();
    public Dictionary<Room, List<RPortal>> portalGroups = new Dictionary<Room, List<RPortal>>();
    public Dictionary<int, Portal> teleports = new Dictionary<int, Portal>();
    public Dictionary<int, List<Barricade>> barricadeGroups = new Dictionary<int, List<Barricade>>();
    public List<Barricade> barricades = new List<Barricade>();

    public Transform backdropRoot;
    public Transform SceneryRoot { get; private set; }
    public Transform ColliderRoot { get; private set; }

    /// <summary>
    /// Starts at -1 until an id is assigned; GetRoom and GetPath use ids as indices into a room
    /// list, so a room must have its real id before it reaches them.
    /// </summary>
    private int _id = -1;
    private BoxCollider _collider;
    /// <summary>
    /// Looks the BoxCollider up once and caches it; the cache is filled again if the cached
    /// component has been destroyed.
    /// </summary>
    public BoxCollider Collider
    {
        get
        {
            if (!_collider)
            {
                _collider = GetComponent<BoxCollider>();
            }
            return _collider;
        }
    }

    /// <summary>
    /// Only PlayerSpawn, Treasure and Hub have colours here, so GetColor throws
    /// KeyNotFoundException for any other room type.
    /// </summary>
    private static Dictionary<RoomTypes, Color> typeColors = new Dictionary<RoomTypes, Color>()
    {
        { RoomTypes.PlayerSpawn, Color.white },
        { RoomTypes.Treasure, Color.cyan },
        { RoomTypes.Hub, Color.green }
    };

    /// <summary>
    /// Footprint in the collider's local units: x is the box width and y carries the box depth (z).
    /// The transform's scale is not applied.
    /// </summary>
    public Vector2 Size
    {
        get
        {
            Vector3 boxSize = Collider.size;
            return new Vector2(boxSize.x, Collider.size.z);
        }
    }

    private HashSet<Entity> _localEntities = new HashSet<Entity>();
    public HashSet<Entity> LocalEntities
    {
        get { return _localEntities; }
    }

    public bool IsSleeping
    {
        get { return isSleeping; }
    }

    /// <summary>
    /// Counts ships that have AI and are on Composer.EnemyTeam, whatever their state;
    /// LocalAliveEnemyCount adds the Alive check.
    /// </summary>
    public int LocalEnemyCount
    {
        get
        {
            int count = 0;
            foreach (var entity in LocalEntities)
            {
                var ship = entity as Ship;
                if (ship && ship.AI && ship.Team == Composer.EnemyTeam) { count++; }
            }
            return count;
        }
    }

    public int LocalAliveEnemyCount
    {
        get
        {
            int count = 0;
            foreach (var entity in LocalEntities)
            {
                var ship = entity as Ship;
                if (ship && ship.AI && 
                    ship.Team == Composer.EnemyTeam && 
                    ship.State == Ship.StateTypes.Alive)
                { count++; }
            }
            return count;
        }
    }

    private AINetwork _aiNetwork;
    public AINetwork AINetwork
    {
        get { return _aiNetwork; }
    }

    /// <summary>
    /// Collects every player ship in the room into the shared buffer and picks one at random;
    /// returns null when there are none.
    /// </summary>
    public Ship GetRandomPlayer()
    {
        shipBuffer.Clear();
        foreach (var entity in LocalEntities)
        {
            var ship = entity as Ship;
            if (ship && ship.ShipClass == ShipClasses.Player)
            {
                shipBuffer.Add(ship);
            }
        }
        if (shipBuffer.Count > 0) { return shipBuffer.GetRandomElement(); }
        return null;
    }

    /// <summary>
    /// Runs when the component is created, before Init, so SceneryRoot, ColliderRoot and the
    /// AINetwork already exist when Init or the cull methods run.
    /// </summary>
    private void Awake()
    {
        SceneryRoot = new GameObject("Scenery Root").transform;
        SceneryRoot.SetParent(transform, false);

        ColliderRoot = new GameObject("Collider Root").transform;
        ColliderRoot.SetParent(transform, false);

        _aiNetwork = gameObject.AddComponent<AINetwork>();
    }

    /// <summary>
    /// Must run after tileSize is set and after the LevelGenerator singleton exists, since each
    /// RoomCuller reads its LevelScale. It also fills lights and roofs, which the cull and roof
    /// methods loop over.
    /// </summary>
    public void Init()
    {
        enabled = true;

        GameObject nearCullerGO = new GameObject("Near Culler");
        nearCullerGO.transform.position = transform.position;
        nearCullerGO.transform.rotation = transform.rotation;
        nearCullerGO.transform.parent = transform;
        nearCuller = nearCullerGO.AddComponent<RoomCuller>();
        nearCuller.Changed += OnNearCullerChanged;
        // Margins of 12, 16 and 40 tiles give three nested trigger boxes: with tileSize (10, 8)
        // the near box spans 22 by 20 tiles, the mid 26 by 24 and the far 50 by 48, each then
        // scaled by LevelScale in RoomCuller.Init.
        nearCuller.Init(tileSize + new Vector2(12, 12));

        GameObject midCullerGO = new GameObject("Mid Culler");
        midCullerGO.transform.position = transform.position;
        midCullerGO.transform.rotation = transform.rotation;
        midCullerGO.transform.parent = transform;
        midCuller = midCullerGO.AddComponent<RoomCuller>();
        midCuller.Changed += OnMidCullerChanged;
        midCuller.Init(tileSize + new Vector2(16, 16));

        GameObject farCullerGO = new GameObject("Far Culler");
        farCullerGO.transform.position = transform.position;
        farCullerGO.transform.rotation = transform.rotation;
        farCullerGO.transform.parent = transform;
        farCuller = farCullerGO.AddComponent<RoomCuller>();
        farCuller.Changed += OnFarCullerChanged;
        farCuller.Init(tileSize + new Vector2(40, 40));

        //Init lights
        lights = GetComponentsInChildren<Light>(true);

        roofs = GetComponentsInChildren<Roof>(true);
        foreach (Roof roof in roofs)
        {
            roof.Init(this);
        }
        // Every roof starts shown.
        ShowRoofs();


        // This local array holds EnemyPoint components, not the portals field; each point is moved
        // onto the y = 0 plane while keeping its x and z.
        EnemyPoint[] portals = GetComponentsInChildren<EnemyPoint>(true);
        foreach (EnemyPoint portal in portals)
        {
            portal.transform.position = new Vector3(portal.transform.position.x, 0,
                portal.transform.position.z);
        }
        // roamPath is only filled when a roam path root is assigned; otherwise it keeps its
        // current value. Inactive children are left out here.
        if (roamPathRoot)
        {
            roamPath = roamPathRoot.GetComponentsInChildren<EnemyPoint>();
        }
    }

    /// <returns>true if target is accesible from this room through BFS traversal of all traversible connections</returns>
    public bool IsRoomAccesible(Room target)
    {
        // queue and closed are static and shared with GetPath, so they are cleared before each
        // search.
        queue.Clear();
        closed.Clear();

        //Start traversal from this room
        queue.Enqueue(this);
        while (queue.Count > 0)
        {
            Room rm = queue.Dequeue();
            // Rooms are marked closed by id when dequeued, and rooms already closed are never
            // enqueued again.
            closed.Add(rm.Id);

            //Check for target room
            if (rm.IsRoomAccesibleFromThisRoom(target)) { return true; }

            //Recursively check all connecting rooms
            foreach (var c in rm.connections)
            {
                // Skipping closed rooms keeps the search from looping around cycles in the
                // connection graph.
                if (closed.Contains(c.Key.Id)) { continue; }
                if (rm.IsConnectionTraversable(c.Value))
                {
                    queue.Enqueue(c.Key);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Forwards to IsRoomAccesibleFromThisRoom, so AI callers get the same one-hop answer.
    /// </summary>
    public bool IsRoomAccesibleFromThisRoomAI(Room target)
    {
        return IsRoomAccesibleFromThisRoom(target);
    }

    /// <summary>
    /// Looks only at the direct connection from this room to target; rooms reached through other
    /// rooms are handled by IsRoomAccesible.
    /// </summary>
    public bool IsRoomAccesibleFromThisRoom(Room target)
    {
        RoomConnection connection;
        if (connections.TryGetValue(target, out connection) && IsConnectionTraversable(connection)) { return true; }
        return false;
    }

    private bool IsConnectionTraversable(RoomConnection c)
    {
        return false;
    }

    public bool IsConnectedTo(Room r)
    {
        return connections.ContainsKey(r);
    }

    /// <summary>
    /// Links both rooms in one call, each with its own RoomConnection pointing away from itself.
    /// Dictionary.Add throws ArgumentException if the rooms are already linked, so check
    /// IsConnectedTo first.
    /// </summary>
    public void ConnectTo(Room r)
    {
        var conn = new RoomConnection(this, r);
        this.connections.Add(r, conn);
        var inv = new RoomConnection(r, this);
        r.connections.Add(this, inv);
    }

    /// <summary>
    /// Sets IsDiscovered once; later calls return at once.
    /// </summary>
    private void Discover()
    {
        if (IsDiscovered) { return; }
        IsDiscovered = true;
    }

    public void RenderReflectionProbes()
    {
        foreach (ReflectionProbe probe in reflectionProbes)
        {
            probe.RenderProbe();
        }

    }

    /// <summary>
    /// Multiplies each light's current intensity rather than setting it, so calls compound: two
    /// calls with 0.5 leave a light of intensity 2 at 0.5. Needs Init to have filled lights.
    /// </summary>
    public void SetLightIntensity(float intensity)
    {
        foreach (Light light in lights)
        {
            light.intensity *= intensity;
        }
    }

    public static Color GetColor(RoomTypes type)
    {
        return typeColors[type];
    }

    public static Room GetRoom(int id)
    {
        // Room ids are the rooms' indices in Level.rooms (LevelGenerator gives them from 0).
        return Composer.Level.rooms[id];
    }

    /// <summary>
    /// Collects room-layer colliders at pos with a zero-radius overlap into the shared
    /// PhysicsHelper buffer, whose length caps the number of hits. Of those, it keeps the one whose
    /// transform is closest by squared distance, and returns null if pos is inside no room
    /// collider.
    /// </summary>
    public static Room GetNearest(Vector3 pos)
    {
        int count = Physics.OverlapSphereNonAlloc(pos, 0, PhysicsHelper.cBuffers[0], LayerHelper.roomMask);
        Collider nearest = null;
        float minDist = float.MaxValue;
        for (int n = 0; n < count; n++)
        {
            var col = PhysicsHelper.cBuffers[0][n];
            float dist = (pos - col.transform.position).sqrMagnitude;
            if (dist < minDist)
            {
                minDist = dist;
                nearest = col;
            }
        }
        if (nearest) { return nearest.GetComponent<Room>(); }
        return null;
    }

    /// <summary>
    /// Instance form of the static GetPath, starting from this room.
    /// </summary>
    public List<Room> GetPath(Room goal, List<Room> rooms, bool mustBeTraversable = true)
    {
        return GetPath(this, goal, rooms, mustBeTraversable);
    }

    /// <summary>
    /// Static work collections shared by every Room; IsRoomAccesible and GetPath clear them on
    /// entry.
    /// </summary>
    private static Queue<Room> queue = new Queue<Room>();
    private static HashSet<int> closed = new HashSet<int>();
    private static HashSet<int> open = new HashSet<int>();
    private static Dictionary<int, float> costs = new Dictionary<int, float>();
    private static Dictionary<Room, Room> prev = new Dictionary<Room, Room>();

    /// <summary>
    /// Dijkstra search with a cost of 1 per connection, over the rooms given. Room ids must be
    /// unique and equal each room's index in rooms, because costs are keyed by id and rooms[curId]
    /// maps an id back to its room.
    /// </summary>
    public static List<Room> GetPath(Room start, Room goal, List<Room> rooms, bool mustBeTraversable = true)
    {
        open.Clear();
        costs.Clear();
        closed.Clear();
        prev.Clear();
        var path = new List<Room>();
        foreach (var r in rooms)
        {
            open.Add(r.Id);
            costs.Add(r.Id, Mathf.Infinity);
        }
        costs[start.Id] = 0;
        Room current = start;
        while (open.Count > 0)
        {
            // Linear scan for the open room with the lowest cost; on a tie the first one found is
            // kept.
            int curId = open.First();
            foreach (var id in open)
            {
                if (costs[id] < costs[curId])
                {
                    curId = id;
                }
            }
            current = rooms[curId];
            // Stops once the goal is the cheapest open room; its cost can no longer drop.
            if (current == goal) { break; }
            open.Remove(current.Id);
            closed.Add(current.Id);
            foreach (var c in current.connections)
            {
                var neighbour = c.Value.To;
                if (!open.Contains(neighbour.Id)) { continue; }
                // Tests the connection from neighbour back to current, not the one from current to
                // neighbour.
                if (mustBeTraversable && !neighbour.IsRoomAccesibleFromThisRoom(current)) { continue; }
                float candidateCost = costs[current.Id] + 1;
                // Only a strictly lower cost replaces the recorded predecessor, so the first path
                // found among equal-cost paths is kept.
                if (costs[neighbour.Id] > candidateCost)
                {
                    costs[neighbour.Id] = candidateCost;
                    prev[neighbour] = current;
                }
            }
        }
        // Walks predecessors back from goal, then reverses. With A–B–C and prev C→B and B→A, this
        // gives [C, B, A], returned as [A, B, C]. When goal has no predecessor, such as when start
        // is goal or when goal was never reached, the result is [goal] alone.
        while (prev.ContainsKey(goal))
        {
            path.Add(goal);
            goal = prev[goal];
        }
        path.Add(goal);
        path.Reverse();
        return path;
    }

    //true if any doors are unlocked to get through
    public bool IsReachable(Room r)
    {
        //Check if forcefields are down
        foreach (var group in forcefieldGroups)
        {
            // Groups are keyed by the id of the room they guard, and only the first member decides
            // for the whole group; an active field blocks the way.
            if (group.Key == r.Id && group.Value[0].IsFieldActive)
            {
                return false;
            }
        }
        //Check if barricades are down
        foreach (var group in barricadeGroups)
        {
            // A barricade whose object is still active blocks the way.
            if (group.Key == r.Id && group.Value[0].gameObject.activeSelf)
            {
                return false;
            }
        }
        //Check if door is opened
        foreach (var group in doorGroups)
        {
            // A locked padlock on the group's first door blocks the way.
            if (group.Key == r.Id && group.Value[0].Padlock.IsLocked)
            {
                return false;
            }
        }
        //Check if room is connected by door
        foreach (var conn in connections)
        {
            // With nothing blocking, r is reachable only if it is a direct neighbour.
            if (conn.Key == r) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Lockdown tints every door red and locks every door and teleport padlock; lifting it unlocks
    /// them all and leaves the door colour as it is.
    /// </summary>
    public void SetLockdown(bool lockdown)
    {
        foreach (var doorGroup in doorGroups)
        {
            foreach (var door in doorGroup.Value)
            {
                if (lockdown)
                {
                    door.SetColor(Color.red);
                    door.Padlock.Lock();
                }
                else { door.Padlock.Unlock(); }
            }
        }
        foreach (var portalGroup in teleports)
        {
            if (lockdown)
            {
                portalGroup.Value.Padlock.Lock();
            }
            else
            {
                portalGroup.Value.Padlock.Unlock();
            }
        }
    }

    /// <summary>
    /// UpdateSleep makes a new non-player entity match the room's current sleep state; a player
    /// ship arriving also marks the room discovered.
    /// </summary>
    public void RegisterEntity(Entity e)
    {
        LocalEntities.Add(e);
        UpdateSleep(e);
        var ship = e as Ship;
        if (ship && ship.ShipClass == ShipClasses.Player)
        {
            Discover();
        }
    }

    /// <summary>
    /// Removing an entity does not change its sleep state.
    /// </summary>
    public void UnregisterEntity(Entity e)
    {
        LocalEntities.Remove(e);
    }

    /// <summary>
    /// Player ships are never put to sleep or woken by a room; every other entity follows the
    /// room's isSleeping flag.
    /// </summary>
    private void UpdateSleep(Entity e)
    {
        var ship = e as Ship;
        if (ship && ship.ShipClass == ShipClasses.Player)
        {
            return;
        }
        else
        {
            if (IsSleeping) { e.Sleep(); }
            else { e.Wake(); }
        }
    }

    /// <summary>
    /// The early return makes Wake a no-op when the room is already awake, so entities are only
    /// woken on a real change. isSleeping starts false, so a room is awake until its first Sleep.
    /// </summary>
    public void Wake()
    {
        if (!isSleeping) { return; }
        isSleeping = false;
        foreach (var entity in LocalEntities)
        {
           UpdateSleep(entity);
        }
    }

    /// <summary>
    /// Puts every non-player entity in the room to sleep, only when the room changes from awake to
    /// asleep.
    /// </summary>
    public void Sleep()
    {
        if (isSleeping) { return; }
        isSleeping = true;
        foreach (var entity in LocalEntities)
        {
            UpdateSleep(entity);
        }
    }

    /// <summary>
    /// Hides scenery by switching off SceneryRoot; the flag lets repeated calls skip the SetActive.
    /// </summary>
    public void CullRoom()
    {
        if (isRoomCulled) { return; }
        isRoomCulled = true;
        SceneryRoot.gameObject.SetActive(false);
    }

    public void UncullRoom()
    {
        if (!isRoomCulled) { return; }
        isRoomCulled = false;
        SceneryRoot.gameObject.SetActive(true);
    }

    /// <summary>
    /// Switches off each light gathered in Init without changing its intensity, so UncullLighting
    /// restores it as it was.
    /// </summary>
    public void CullLighting()
    {
        if (isLightingCulled) { return; }
        isLightingCulled = true;
        foreach (var light in lights)
        {
            light.enabled = false;
        }
    }

    public void UncullLighting()
    {
        if (!isLightingCulled) { return; }
        isLightingCulled = false;
        foreach (var light in lights)
        {
            light.enabled = true;
        }
    }

    /// <summary>
    /// Only records the culled state in isBackdropCulled.
    /// </summary>
    public void CullBackdrop()
    {
        if (isBackdropCulled) { return; }
        isBackdropCulled = true;
    }

    public void UncullBackdrop()
    {
        if (!isBackdropCulled) { return; }
        isBackdropCulled = false;
    }

    public void ShowRoofs()
    {
        foreach (var roof in roofs)
        {
            roof.Show();
        }
    }

    public void HideRoofs()
    {
        foreach (var roof in roofs)
        {
            roof.Hide();
        }
    }

    /// <summary>
    /// The innermost trigger box: entering it turns lights on and wakes entities, leaving it does
    /// the reverse.
    /// </summary>
    private void OnNearCullerChanged(RoomCuller.EventTypes eventType)
    {
        switch (eventType)
        {
            case RoomCuller.EventTypes.PlayerEntered:
                UncullLighting();
                Wake();
                break;
            case RoomCuller.EventTypes.PlayerExited:
                CullLighting();
                Sleep();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The middle box switches the scenery on and off.
    /// </summary>
    private void OnMidCullerChanged(RoomCuller.EventTypes eventType)
    {
        switch (eventType)
        {
            case RoomCuller.EventTypes.PlayerEntered:
                UncullRoom();
                break;
            case RoomCuller.EventTypes.PlayerExited:
                CullRoom();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The outermost box sets or clears the backdrop flag.
    /// </summary>
    private void OnFarCullerChanged(RoomCuller.EventTypes eventType)
    {
        switch (eventType)
        {
            case RoomCuller.EventTypes.PlayerEntered:
                UncullBackdrop();
                break;
            case RoomCuller.EventTypes.PlayerExited:
                CullBackdrop();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Draws the room footprint one unit high, at the collider centre in the room's local space.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 boxSize;
        Vector2 size = Size;
        boxSize = new Vector3(size.x, 1, Size.y);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Collider.center, boxSize);
    }

    /// <summary>
    /// Probes that are already destroyed fail the Unity bool test and are skipped.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var probe in reflectionProbes)
        {
            if (probe) { Destroy(probe.gameObject); }
        }
        reflectionProbes.Clear();
    }
}
/// <summary>
/// One directed link between two rooms; ConnectTo makes a pair of these, one held by each room.
/// </summary>
public class RoomConnection
{
    public Room From
    {
        get { return _from; }
        private set { _from = value; }
    }

    public Room To
    {
        get { return _to; }
        set { _to = value; }
    }

    private Room _from;
    private Room _to;

    public RoomConnection(Room from, Room to)
    {
        From = from;
        To = to;
    }
}

/// <summary>
/// Trigger box around a room that reports when a player ship enters or leaves it; Room subscribes
/// to Changed in Init.
/// </summary>
public class RoomCuller : MonoBehaviour
{
    public delegate void RoomCullerEvent(EventTypes eventType);
    public event RoomCullerEvent Changed;

    /// <summary>
    /// Raises Changed only when there is at least one subscriber.
    /// </summary>
    public void OnRoomCullerChanged(EventTypes eventType)
    {
        if (Changed != null)
        {
            Changed(eventType);
        }
    }

    public enum EventTypes
    {
        PlayerEntered,
        PlayerExited
    }

    /// <summary>
    /// Uses the shipTrigger layer so ships' colliders set off the trigger. size is in tiles and
    /// becomes world units through LevelScale: with size (22, 20) and scale 2 the box is 44 wide, 2
    /// high and 40 deep.
    /// </summary>
    public void Init(Vector2 size)
    {
        gameObject.layer = LayerHelper.shipTrigger;
        var col = gameObject.AddComponent<BoxCollider>();
        col.isTrigger = true;
        size *= Singleton<LevelGenerator>.Instance.LevelScale;
        col.size = new Vector3(size.x, Singleton<LevelGenerator>.Instance.LevelScale, size.y);
    }

    /// <summary>
    /// Only player ships raise PlayerEntered; other ships do nothing here.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        Ship s = other.GetComponent<Ship>();
        if (s.ShipClass == ShipClasses.Player)
        {
            OnRoomCullerChanged(EventTypes.PlayerEntered);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        var s = other.GetComponent<Ship>();
        if (s.ShipClass == ShipClasses.Player)
        {
            OnRoomCullerChanged(EventTypes.PlayerExited);
        }
    }
}

public class RoomEnvironment : MonoBehaviour
{
    public List<Color> materialColors = new List<Color>();
    public List<GameObject> details = new List<GameObject>();
}

[Serializable]
public class RoomParams
{
    [Range(0, 1)]
    public float roofChance;
    public bool canBeExit;
    public bool canBeSpawn;
    public bool canBeBossArena;
    public bool canBeHub;
    public bool canBeObject;
    public bool canBeConnector;
    public bool canBeObjective;
    public bool canBeTreasure;
}

/// <summary>
/// Asset that holds room layouts and hands one out at random on each Get.
/// </summary>
[CreateAssetMenu]
public class RoomPool : ScriptableObject
{
    [SerializeField] private List<RoomLayout> rooms = new List<RoomLayout>();

    public RoomLayout Get()
    {
        return rooms.GetRandomElement<RoomLayout>();
    }
}

[Serializable]
public class RoomTemplate : MonoBehaviour
{
    public RoomParams roomParams;
}

[Serializable]
public class RoomTemplateEntry
{
    public RoomTemplate template;
    [Range(0, 1)]
    public float difficulty;
    public float weight;
    public List<RoomTypes> allowedRoomTypes = new List<RoomTypes>();
}

/// <summary>
/// Gives its object a child collider on the room layer, a trigger sphere of collisionRadius with a
/// kinematic Rigidbody, so it raises trigger events with room colliders without being moved by
/// physics.
/// </summary>
public class RoomTraveller : MonoBehaviour {

    private GameObject roomCollider;

    public float collisionRadius;

	private void Start () {
        roomCollider = new GameObject("Room Collider");
        roomCollider.transform.SetParent(transform, false);
        roomCollider.layer = LayerHelper.room;

        //Enemies (Trigger)
        var enemyCollider = roomCollider.AddComponent<SphereCollider>();
        enemyCollider.radius = collisionRadius;
        enemyCollider.isTrigger = true;

        //Body (Rigidbody)
        var rigidbody = roomCollider.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
    }

}

/// <summary>
/// Base marker for points placed in a room layout; subclasses override GizmoColor to change the
/// sphere's colour.
/// </summary>
public class RPoint : MonoBehaviour
{
    protected virtual Color GizmoColor
    {
        get { return Color.white; }
    }

    protected virtual void OnDrawGizmos()
    {
        Gizmos.color = GizmoColor;
        Gizmos.DrawSphere(transform.position, 0.1f);
    }
}

/// <summary>
/// Marks an entrance or exit of a room; the gizmo draws a line along its forward axis and a thin
/// unit square.
/// </summary>
public class RPortal : MonoBehaviour
{
    public enum Types { Entrance, ExitMain, ExitSide }
    public Types type;

    public enum AlignTypes { X, Z }
    public AlignTypes alignment;


    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(1, 1, 0.1f));
    }
}

/// <summary>
/// Editor marker for a reflection probe; its footprint is size scaled by
/// LevelGenerator.ReflectionProbeSize and drawn in the point's local space.
/// </summary>
public class RReflectionProbe : RPoint
{
    public Vector2 size = new Vector2(1, 1);

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, 0.3f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(size.x, 0.2f, size.y) * LevelGenerator.ReflectionProbeSize);
    }
}

/// <summary>
/// Point(s) in a level for decor spawn (cover, props, etc.)
/// </summary>
public class RScenery : MonoBehaviour
{
    [SerializeField] private GameObject prefab;
    [SerializeField] private Types type;
    public Types Type { get { return type; } }
    [SerializeField, Range(0, 1)] private float spawnChance = 1;

    public enum Types { Wall, Floor }

    /// <summary>
    /// Spawns the prefab as a child of this point with probability spawnChance; a missing prefab is
    /// logged and nothing spawns.
    /// </summary>
    public virtual void Init()
    {
        if (RndHelper.Bool(spawnChance))
        {
            if (prefab)
            {
                GameObject inst = Instantiate(prefab, transform.position, transform.rotation, transform);
                // GetComponents reads only the instance's root, so only root colliders are found
                // and the layer is set on the root object alone: level for walls, floor for
                // floors.
                var cols = inst.GetComponents<Collider>();
                switch (type)
                {
                    case Types.Wall:
                        foreach (var col in cols)
                        {
                            col.gameObject.layer = LayerHelper.level;
                        }
                        break;
                    case Types.Floor:
                        foreach (var col in cols)
                        {
                            col.gameObject.layer = LayerHelper.floor;
                        }
                        break;
                }
            }
            else { Debug.LogError(name + " scenery prefab is null"); }
        }
    }

    /// <summary>
    /// Sets four team colour slots from env.materialColors, which needs at least four entries; only
    /// the first is scaled by baseIntensity. Renderer.materials gives per-renderer copies, so
    /// shared material assets are left unchanged.
    /// </summary>
    public static void UpdateMaterial(GameObject go, RoomEnvironment env, float baseIntensity = 1)
    {
        var mrs = go.GetComponentsInChildren<MeshRenderer>(true);
        foreach (var mr in mrs)
        {
            foreach (var material in mr.materials)
            {
                material.SetColor("_TeamColor0", env.materialColors[0] * baseIntensity);
                material.SetColor("_TeamColor1", env.materialColors[1]);
                material.SetColor("_TeamColor2", env.materialColors[2]);
                material.SetColor("_TeamColor3", env.materialColors[3]);
            }
        }
    }

    /// <summary>
    /// Sets the same emission colour on every material of every MeshRenderer under go, inactive
    /// ones included.
    /// </summary>
    public static void SetEmission(GameObject go, Color color)
    {
        var mrs = go.GetComponentsInChildren<MeshRenderer>(true);
        foreach (var mr in mrs)
        {
            foreach (var material in mr.materials)
            {
                material.SetColor("_EmissionColor", color);
            }
        }
    }

    /// <summary>
    /// Previews the prefab's meshes at this point, solid and then as a wire at half the colour;
    /// walls draw brighter than floors. Nothing is drawn without a prefab.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!prefab) { return; }
        Color c;
        switch (type)
        {
            case Types.Wall:
                c = Color.white * 0.8f;
                break;
            default:
            case Types.Floor:
                c = Color.white / 2;
                break;
        }
        Gizmos.color = c;
        var meshFilters = prefab.GetComponentsInChildren<MeshFilter>(true);
        foreach (var mf in meshFilters)
        {
            var mesh = mf.sharedMesh;
            Gizmos.DrawMesh(mesh, transform.position, transform.rotation, Vector3.Scale(transform.localScale, prefab.transform.localScale));
            Gizmos.color = c / 2;
            Gizmos.DrawWireMesh(mesh, transform.position, transform.rotation, Vector3.Scale(transform.localScale, prefab.transform.localScale));
        }
    }
}

public class RSceneryGroup : MonoBehaviour
{
    public RoomEnvironment environment;
}
