/*
 * Runs the loop of a session. Start seeds the random generator, disables the component, puts ships
 * to sleep and opens the between-level menu chain, which ends at the level menu. StartLevel resets
 * ships and generates the level. Once generation calls back, InitLevel wakes the first two rooms,
 * spawns the first player and adds a Spawner. While enabled, LateUpdate checks whether every
 * player is dead (game over) or every player has jumped (EndLevel after a delay), and disables
 * itself so either outcome runs once. Static helpers query the GameManager's players for averages,
 * equipment and the nearest living ship.
 */
using System;
using System.Collections;
using UnityEngine;

public class Composer : Singleton<Composer>
{
    public Session Session { get; private set; }
    private Level level;
    /// <summary>
    /// Static shortcut to the singleton's current level; it stays null until StartLevel runs, which
    /// NextLevel checks before reading its type.
    /// </summary>
    public static Level Level => Singleton<Composer>.Instance.level;
    private bool showShop = false;
    /// <summary>
    /// Counts players whose ship is in the Alive state.
    /// </summary>
    public int AlivePlayerCount
    {
        get
        {
            //Status count
            int playersAlive = 0;
            foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
            {
                if (player.Ship.State == Ship.StateTypes.Alive) playersAlive++;
            }

            return playersAlive;
        }
    }
    /// <summary>
    /// Averages the positions of players that still have a ship, using Unity's object truthiness.
    /// For example, ships at (0,0,0) and (4,0,2) give (2,0,1); with no ships it returns zero
    /// instead of dividing.
    /// </summary>
    public static Vector3 AveragePlayerPosition
    {
        get
        {
            Vector3 playersPos = Vector3.zero;
            int playersAlive = 0;
            foreach (var player in Singleton<GameManager>.Instance.Players)
            {
                if (player.Ship)
                {
                    playersPos += player.Ship.transform.position;
                    playersAlive++;
                }
            }
            if (playersAlive == 0) return Vector3.zero;
            playersPos /= playersAlive;
            return playersPos;
        }
    }

    /// <summary>
    /// Team ids: players are team 0, enemies team 1.
    /// </summary>
    public static short PlayerTeam => 0;
    public static short EnemyTeam => 1;
    public Spawner Spawner { get; private set; }

    public static float AveragePlayerOrbitorCount
    {
        get
        {
            float orbitors = 0;
            foreach (var player in Singleton<GameManager>.Instance.Players)
            {
                orbitors += player.Ship.OrbitorCount;
            }
            // The divisor is the total player count. For example, ships with 3 and 1 orbitors give
            // 2.
            return orbitors / Singleton<GameManager>.Instance.Players.Count;
        }
    }

    public static float AveragePlayerHullPercentage
    {
        get
        {
            float percentage = 0f;
            foreach (var player in Singleton<GameManager>.Instance.Players)
            {
                // A missing ship adds nothing but still counts in the divisor, so one ship at 80
                // percent and one player without a ship average to 40.
                if (player.Ship) percentage += player.Ship.HullPercent;
            }
            percentage /= Singleton<GameManager>.Instance.Players.Count;
            return percentage;
        }
    }

    public static float AveragePlayerEnergyPercentage
    {
        get
        {
            float percentage = 0f;
            foreach (var player in Singleton<GameManager>.Instance.Players)
            {
                // Same averaging as the hull figure, applied to MatterPercent.
                if (player.Ship) percentage += player.Ship.MatterPercent;
            }
            percentage /= Singleton<GameManager>.Instance.Players.Count;
            return percentage;
        }
    }

    public void LoadSession(Session session)
    {
        this.Session = session;
    }

    /// <summary>
    /// Init leaves the component disabled, so LateUpdate's checks stay off until InitLevel turns
    /// them back on.
    /// </summary>
    void Start()
    {
        Init();

        SleepPlayers();
        NextLevel();
    }

    void LateUpdate()
    {
        UpdatePlayerStates();
    }

    public void Init()
    {
        // Seeds from the current tick count truncated to int, so each launch gets a different
        // random sequence.
        UnityEngine.Random.InitState((int)DateTime.Now.Ticks);

        enabled = false;
    }

    void NextLevel()
    {
        // The shop flag comes from the level just finished. On the first call Level is null, so no
        // shop appears.
        showShop = Level != null && Level.type == Level.Types.Elite;

        // When LevelCount reaches Session.Length the session summary opens. After earlier levels
        // the level summary opens, and before any level the chain starts directly. Both summaries
        // call back into OnLevelSummaryClosed.
        if (Session.LevelCount == Session.Length)
        {
            HMenu.Create(HMenu.MenuTypes.SummarySession, OnLevelSummaryClosed);
        }
        else if (Session.LevelCount > 0)
        {
            HMenu.Create(HMenu.MenuTypes.SummaryLevel, OnLevelSummaryClosed);
        }
        else
        {
            OnLevelSummaryClosed();
        }
    }

    /// <summary>
    /// This is re-entered as the perk and shop menu callback. While any player still has a LevelBuffer
    /// entry another perk menu opens. Then the shop opens once after an elite level, and only then
    /// is the level menu shown.
    /// </summary>
    void OnLevelSummaryClosed()
    {
        // Players are scanned in order. Those before the first player with buffered level-ups are
        // marked as not shopping, and that player is marked as shopping while a perk menu opens
        // with this method as its callback. The rest are left alone until a later pass.
        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            if(player.Ship.Pilot.LevelBuffer.Count > 0)
            {
                HMenu.Create(HMenu.MenuTypes.Perk, OnLevelSummaryClosed);
                player.Ship.IsShopping = true;
                return;
            }
            else
            {
                player.Ship.IsShopping = false;
            }
        }

        if (showShop)
        {
            // Clearing the flag before opening the shop stops the shop from reopening when its
            // close re-enters this method.
            showShop = false;
            HMenu.Create(HMenu.MenuTypes.Shop, OnLevelSummaryClosed);
            return;
        }

        // The level menu is opened with no callback, which ends the chain.
        HMenu.Create(HMenu.MenuTypes.Level);
    }

    public void StartLevel(Level level)
    {
        // Order matters: the session and music are told first, then ships are reset and the camera
        // transition is set before generation starts. Generation reports progress to the loading
        // screen and finishes in OnLevelGenerated.
        Session.LevelSelected(level);

        Singleton<MusicController>.Instance.OnLevelSelected(level);

        ResetPlayerShips();
        Session.Players[0].shipCamera.SetTransition();

        // The field must be set before generation completes, because InitLevel reads the static
        // Level when it initialises rooms.
        this.level = level;

        var screen = HLoadingScreen.Create(Singleton<GameManager>.Instance.UIRoot.transform);

        //Generate a new level
        Singleton<LevelGenerator>.Instance.Generate(level, screen.UpdateProgress, OnLevelGenerated);
    }

    private void LevelCompleted()
    {
        // Destroying the Spawner component ends spawning for the finished level; InitLevel adds a
        // fresh one.
        Destroy(Spawner);
        Session.LevelCompleted(Level);

        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            player.ControlsActive = false;
        }

        SleepPlayers();
    }

    void OnLevelGenerated(Level level)
    {
        StartCoroutine(InitLevel(level));
    }

    /// <summary>
    /// Every room is initialised, then the end of one frame passes before music, fog and room
    /// wake-up. The fog tween eases from 4 down to 1 over 3 seconds and writes each value to
    /// EnvironmentGenerator.FogIntensity. Only rooms 0 and 1 are woken and unculled, and only room
    /// 0 has its roofs hidden, so the level needs at least two rooms.
    /// </summary>
    IEnumerator InitLevel(Level level)
    {
        foreach (Room room in Level.rooms) room.Init();

        yield return new WaitForEndOfFrame();

        Singleton<MusicController>.Instance.OnLevelStarted();

        var tween = LeanTween.value(4, 1f, 3);
        tween.setEase(LeanTweenType.easeInOutCubic);
        tween.setOnUpdate(OnFogIntensityCallback);

        level.rooms[0].Wake();
        level.rooms[0].UncullRoom();
        level.rooms[0].UncullLighting();
        level.rooms[0].UncullBackdrop();
        level.rooms[0].HideRoofs();

        level.rooms[1].Wake();
        level.rooms[1].UncullRoom();
        level.rooms[1].UncullLighting();
        level.rooms[1].UncullBackdrop();

        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            player.ControlsActive = true;
        }

        // Only the first GameManager player is placed at the level's spawn point and given the
        // intro.
        SpawnPlayer(Singleton<GameManager>.Instance.Players[0], level.playerSpawn);

        // Re-enabling turns LateUpdate's dead and jumped checks back on for the new level.
        enabled = true;

        Spawner = gameObject.AddComponent<Spawner>();
        Spawner.Init(level, OnSpawnerCompleted);
    }

    void OnSpawnerCompleted()
    {
        // Once the spawner reports completion, every player's ship may jump and the music switches
        // to its cleared state.
        foreach (var kPlayer in Singleton<GameManager>.Instance.Players)
        {
            kPlayer.Ship.CanJump = true;
        }
        Singleton<MusicController>.Instance.OnLevelCleared();
    }

    void OnFogIntensityCallback(float val)
    {
        Singleton<EnvironmentGenerator>.Instance.FogIntensity = val;
    }

    void ResetPlayerShips()
    {
        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            player.Ship.Reset();
        }
    }

    void SleepPlayers()
    {
        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            player.Ship.Sleep();
        }
    }

    void WakePlayers()
    {
        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            player.Ship.Wake();
        }
    }

    public static bool AnyPlayerHasWeapon(WeaponData prefab)
    {
        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            if (player.Ship && player.Ship.HasWeapon(prefab)) return true;
        }
        return false;
    }

    public static bool EveryPlayerHasWeapon(WeaponData prefab)
    {
        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            if (player.Ship && player.Ship.HasWeapon(prefab) == false) return false;
        }
        return true;
    }

    public static bool EveryPlayerHasCore(DroneData prefab)
    {
        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            if (player.Ship && player.Ship.Drone.DroneData != prefab) return false;
        }
        return true;
    }

    public static bool EveryPlayerHasDrive(DriveData prefab)
    {
        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            if (player.Ship && player.Ship.Drive != prefab) return false;
        }
        return true;
    }

    public static GameObject GetNearestAlivePlayer(Vector3 pos)
    {
        GameObject nearest = null;
        // Squared distances keep the same ordering as real distances without a square root. The
        // method returns null when no ship is alive.
        float minDist = float.MaxValue;

        foreach (TALSALIX.Player player in Singleton<GameManager>.Instance.Players)
        {
            if (player.Ship.State != Ship.StateTypes.Alive) continue;

            float distSqr = (player.Ship.transform.position - pos).sqrMagnitude;
            if (distSqr < minDist)
            {
                minDist = distSqr;
                nearest = player.Ship.gameObject;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Counts over Session.Players rather than the GameManager list. A player without a ship counts
    /// as dead; otherwise a ship that has jumped counts as jumped. For example, with two players
    /// where one is dead and one has jumped, neither count reaches the total, so nothing happens.
    /// </summary>
    void UpdatePlayerStates()
    {
        //Count dead players and players that jumped
        int playersTotal = Session.Players.Count;
        int playersDead = 0, playersJumped = 0;
      
        foreach (TALSALIX.Player player in Session.Players)
        {
            if (player.Ship == false) playersDead++;
            else if (player.Ship.HasJumped) playersJumped++;
        }

        if (playersDead == playersTotal)
        {
            // Disabling first stops LateUpdate from repeating this branch on the next frame.
            enabled = false;
            GameOver();
        }
        else if (playersJumped == playersTotal)
        {
            enabled = false;

            // EndLevel is invoked by name after 1.7 seconds, so renaming that method breaks this
            // call without any compile error.
            Invoke("EndLevel", 1.7f);
        }

    }

    void GameOver()
    {
        Session.LevelFailed(Level);
        Singleton<SteamStats>.Instance.Upload();

        Spawner.enabled = false;
        HMenu.Create(HMenu.MenuTypes.SummarySession);
    }

    public void EndLevel()
    {
        // Closes out the level (spawner removed, controls off, ships asleep), then reopens the
        // menu chain.
        LevelCompleted();
        NextLevel();
    }

    /// <summary>
    /// The ship is moved to the spawn point, the intro overlay and a 1.5 second camera intro start,
    /// and the ship is woken and then put back to sleep. TeleportPlayer waits the same 1.5 seconds
    /// before the camera follows and the teleporter effect is created.
    /// </summary>
    private void SpawnPlayer(TALSALIX.Player player, Vector3 spawnPos)
    {
        player.Ship.transform.position = spawnPos;
        Transform canvas = player.uiGroup.transform;

        HIntro.Create(canvas, Session.LevelCount, Level);

        player.shipCamera.SetIntro(1.5f);
        player.Ship.Wake();
        player.Ship.Sleep();

        StartCoroutine(TeleportPlayer(player));
    }

    IEnumerator TeleportPlayer(TALSALIX.Player player)
    {
        yield return new WaitForSeconds(1.5f);

        player.shipCamera.SetFollow();

        float delay = 1.5f;
        Teleporter.Create(player.Ship.transform.position, player.Ship, 4, delay, player.Ship.ShipColors.fx.Color);
    }

    public void RespawnPlayer(Ship ship, Room room)
    {
        StartCoroutine(DoRespawnPlayer(ship, room));
    }

    IEnumerator DoRespawnPlayer(Ship ship, Room room)
    {
        // The ship object is inactive for 4 seconds before Respawn is called.
        ship.gameObject.SetActive(false);
        yield return new WaitForSeconds(4f);
        ship.Respawn();
    }
}
