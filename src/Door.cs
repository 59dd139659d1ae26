/*
 * Opens a door by tweening its panel down and closes it by tweening the panel back up, exposing
 * both actions to a Padlock. Create instantiates the prefab and calls Init, which caches the
 * panel's material and collider, restyles the panel, scales the door to the level and hands the
 * padlock to every child keypad. During a move the panel's collider switches at the halfway point.
 * When a move ends, the pathing around the door is updated (false after opening, true after
 * closing) and the emission is set to black or to the stored color.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Door : MonoBehaviour
{
    public bool IsOpen { get; private set; }

    // Depth to know how far the door descends on open
    [SerializeField]
    private float moveDist;

    // Time to move the doors
    [SerializeField]
    private float moveTime;

    // Sound to play while the doors move
    [SerializeField]
    private string openSound;

    // Sound to play when the doors stop
    [SerializeField]
    private string closeSound;

    [SerializeField]
    private GameObject door;

    private float curSpeed;

    private Rigidbody rigidbody;

    private new Collider collider;

    private Material material;

    private Color c_color;

    public Padlock Padlock { get; private set; }

    #region Core
    private void Awake()
    {
        // The padlock is given Close and Open as its two callbacks; keypads reach the door only
        // through it.
        this.Padlock = new Padlock(Close, Open);

        // A kinematic rigidbody without gravity lets the tween move the panel with MovePosition
        // and interpolation, rather than by setting the transform directly.
        rigidbody = door.gameObject.AddComponent<Rigidbody>();
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

        this.gameObject.layer = LayerHelper.level;
        door.gameObject.layer = LayerHelper.level;
    }

    public static Door Create(Vector3 pos, Quaternion rot, Transform parent, GameObject doorPrefab, RoomEnvironment env)
    {
        Door door = Instantiate(doorPrefab, pos, rot, parent).GetComponent<Door>();
        door.Init(env);

        return door;
    }

    private void Init (RoomEnvironment env)
    {
        this.material = this.door.GetComponent<MeshRenderer>().material;
        this.collider = this.door.GetComponent<Collider>();

        RScenery.UpdateMaterial(this.door, env, 0.5f);

        // moveDist is applied through TransformPoint, so the travel distance grows with this scale
        // too.
        this.transform.localScale *= Singleton<LevelGenerator>.Instance.LevelScale;

        // A keypad on the door spends a ship's key to unlock the door's padlock.
        foreach (Keypad keypad in this.GetComponentsInChildren<Keypad>())
            keypad.Init(this.Padlock);
    }
    #endregion// Core

    /// <summary>
    /// Only stores the color; it appears the next time the door finishes closing.
    /// </summary>
    public void SetColor(Color color)
    {
        this.c_color = color;
    }

    public void Open()
    {
        // Cancelling stops any move still running. The new tween always starts at 0, not at the
        // panel's current position.
        LeanTween.cancel(this.gameObject);
        var t = LeanTween.value(this.gameObject, 0.0f, 1.0f, moveTime);
        t.setOnUpdate(OnValueUpdate);
        t.setOnComplete(OnOpened);

        StartSound();
    }

    public void Close()
    {
        LeanTween.cancel(this.gameObject);
        var t = LeanTween.value(this.gameObject, 1.0f, 0.0f, moveTime);
        t.setOnUpdate(OnValueUpdate);
        t.setOnComplete(OnClosed);

        StartSound();
    }

    /// <summary>
    /// Each move first clears this panel's sounds and then plays the open sound; StopSound does the
    /// same with the close sound when a move ends.
    /// </summary>
    private void StartSound()
    {
        MasterAudio.StopAllSoundsOfTransform(door.transform);
        MasterAudio.PlaySound3DFollowTransformAndForget(openSound, door.transform);
    }

    private void StopSound()
    {
        MasterAudio.StopAllSoundsOfTransform(door.transform);
        MasterAudio.PlaySound3DFollowTransformAndForget(closeSound, door.transform);
    }

    private void OnValueUpdate(float val)
    {
        // val runs from 0 (closed) to 1 (open); with moveDist 2 and val 0.5 the panel sits 1 local
        // unit below the door's origin.
        var currentPos = this.transform.TransformPoint((Vector3.down * val) * this.moveDist);

        // Use the rb to simulate Unity's physics loop
        this.rigidbody.MovePosition(currentPos);

        // The collider turns off once val reaches 0.5 and turns back on below that, so the panel
        // only blocks while mostly raised.
        if (this.collider.enabled)
        {
            if (val >= 0.5f)
                this.collider.enabled = false;
        }
        else
        {
            if (val < 0.5f)
                this.collider.enabled = true;
        }
    }

    private void OnOpened()
    {
        // The pathing area is one level-scale cube centred on the door.
        PathingHelper.ModifyPathing(this.transform.position, Vector3.one * Singleton<LevelGenerator>.Instance.LevelScale, false);

        StopSound();
        this.material.SetColor(ShaderHelper.EmissionColorID, Color.black);
    }

    private void OnClosed()
    {
        PathingHelper.ModifyPathing(this.transform.position, Vector3.one * Singleton<LevelGenerator>.Instance.LevelScale, true);

        StopSound();
        this.material.SetColor(ShaderHelper.EmissionColorID, c_color);
    }
}
