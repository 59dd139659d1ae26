/*
 * Base class for panels that show, hide and refresh themselves together with a list of child
 * UIObjects. Init passes the player and controller down the tree and sets the starting state, and
 * Show and Hide cascade to sub-objects. Exclusive objects go through the controller's queue so
 * that only one is shown at a time. Show may therefore return without displaying anything until
 * the controller calls it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIObject : MonoBehaviour {

    // Public controls
    public bool isExclusive;
    public bool startActive;
    public bool useOffset;
    public bool refreshSubobjects;
    public List<UIObject> subObjects = new List<UIObject>();
    public string displayedName;

    // Private components
    UIController uiController;

    // Protected components
    protected TALSALIX.Player player;

    // Protected
    protected UIController UiController { get { return uiController; } }

    // Methods
    public virtual void Init(TALSALIX.Player player, UIController uiController)
    {
        this.player = player;
        this.uiController = uiController;

        // Init must run before Show or Hide, since exclusive objects use the controller it stores.
        gameObject.SetActive(startActive);

        if (!useOffset)
        {
            // Without useOffset, the object is snapped to its parent's origin.
            transform.localPosition = Vector3.zero;
        }

        foreach (UIObject subObject in subObjects)
        {
            subObject.Init(player, uiController);
        }
    }

    public virtual void Show(bool overrideQueue = false)
    {
        if (isExclusive)
        {
            if (overrideQueue)
            {
                // The override hides the current head and empties the queue, so this object
                // becomes the head at once.
                uiController.ClearQueue();
            }
            // An exclusive object that is not at the head is only enqueued. The controller calls
            // Show again once it reaches the head, and that call passes this check.
            if (uiController.curExclusiveUI != this)
            {
                uiController.QueueUIObject(this);
                return;
            }
        }

        Refresh();

        gameObject.SetActive(true);
        foreach (UIObject subObject in subObjects)
        {
            // Sub-objects show with the default queue behaviour, so an exclusive sub-object is
            // queued like any other.
            subObject.Show();
        }
    }

    public virtual void Hide()
    {
        // Leaving the queue shows the next waiting exclusive object, if any; nothing happens if
        // this one is not the head.
        if (isExclusive)
            uiController.DequeueUIObject(this);

        Clear();

        gameObject.SetActive(false);
        foreach (UIObject subObject in subObjects)
        {
            subObject.Hide();
        }
    }

    public void ChangeState(bool overrideQueue = false)
    {
        // Uses the object's own active flag, so an inactive parent does not count.
        if (gameObject.activeSelf)
        {
            Hide();
        }
        else
        {
            Show(overrideQueue);
        }
    }

    protected virtual void Refresh()
    {
        // Cascades only when refreshSubobjects is set; each sub-object's Show still runs its own
        // Refresh.
        if (refreshSubobjects)
        {
            foreach (UIObject subObject in subObjects)
            {
                subObject.Refresh();
            }
        }
    }

    /// <summary>
    /// Empty hook that Hide runs before deactivation.
    /// </summary>
    protected virtual void Clear()
    {

    }

    public virtual void Remove()
    {
        // Destroys the object without calling Hide or leaving the controller's queue.
        Destroy(gameObject);
    }
}
