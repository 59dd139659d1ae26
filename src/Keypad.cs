/*
 * An interactable that any ship holding at least one key can use. Using it spends a key, unlocks
 * the padlock its door passed in, and switches off its own trigger so it cannot be used again.
 */
using UnityEngine;

public class Keypad : Interactable
{
    public override string Label { get { return "KEYPAD"; } }

    public override string Description { get { return string.Empty; } }

    private Padlock padlock;

    private const float triggerRadius = 0.5f;

    private SphereCollider collider;

    private Material material;

    [SerializeField]
    private GameObject padPrefab;

    #region Core
    private void Awake()
    {
        this.gameObject.layer = LayerHelper.interactable;
    }

    /// <summary>
    /// Must be called before Interact, because the padlock and collider are set only here;
    /// Door.Init calls it for each child keypad.
    /// </summary>
    public void Init(Padlock padlock)
    {
        this.padlock = padlock;

        this.collider = this.gameObject.AddComponent<SphereCollider>();
        this.collider.isTrigger = true;
        this.collider.radius = triggerRadius;

        // The pad is placed one floor height below the keypad and parented to it.
        var pad = Instantiate(this.padPrefab, this.transform.position + Vector3.down * Singleton<LevelGenerator>.Instance.FloorHeight, Quaternion.identity, this.transform);

        this.material = pad.GetComponent<MeshRenderer>().material;
    }
    #endregion// Core

    public override bool IsInteractable(Ship interactor)
    {
        return interactor.Keys > 0;
    }

    public override void Interact(Ship interactor)
    {
        interactor.ConsumeKey();

        this.padlock.Unlock();

        this.collider.enabled = false;
    }
}
