/*
 * Instantiates the configured UI prefabs under the player's UI root and runs a queue of exclusive
 * UIObjects, of which only the head is shown. UIObject.Show enqueues an exclusive object that is
 * not at the head. UIObject.Hide takes the head out, and the next object in line is then shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIController : MonoBehaviour {

    // Public controls
    public List<UIObject> uiObjects = new List<UIObject>();

    // Components
    private Canvas canvas;
    private TALSALIX.Player player;

    // Locks
    private UIObject curTooltip;

    // Private containers
    private Queue<UIObject> uiQueue = new Queue<UIObject>();

    // Methods
    public UIObject curExclusiveUI
    {
        // The head of the queue, or null when it is empty. UIObject.Show compares itself with this
        // to decide whether to display.
        get
        {
            if (uiQueue.Count > 0)
                return uiQueue.Peek();
            else
                return null;
        }
    }

    /// <summary>
    /// player must be set before the prefabs are added, since AddUIObject parents instances under
    /// player.uiRoot.
    /// </summary>
    public void Init(TALSALIX.Player player)
    {
        this.player = player;

        canvas = transform.root.GetComponentInChildren<Canvas>();

        foreach(UIObject uiObject in uiObjects)
        {
            AddUIObject(uiObject);
        }
    }

    private void Awake()
    {
        gameObject.AddComponent<DragController>();
    }

    public void ClearQueue()
    {
        if (uiQueue.Count == 0) return;

        // Dequeuing before Hide matters. Hide on an exclusive object calls DequeueUIObject, which
        // now finds a different head (or none) and returns, so no waiting object is shown before
        // the queue is cleared. Only the head is hidden, because the rest were never shown.
        uiQueue.Dequeue().Hide();
        uiQueue.Clear();
    }

    public void QueueUIObject(UIObject uiObject)
    {
        uiQueue.Enqueue(uiObject);

        // Shown only if it became the head, which means the queue was empty; otherwise it waits
        // for DequeueUIObject.
        if (uiQueue.Peek() == uiObject)
        {
            uiObject.Show();
        }
    }

    public void DequeueUIObject(UIObject uiObject)
    {
        if (uiQueue.Count == 0) return;
        // Only the head can leave; calls for any other object are ignored.
        if (uiQueue.Peek() != uiObject) return;

        uiQueue.Dequeue();

        if (uiQueue.Count > 0)
            uiQueue.Peek().Show();
    }

    private void AddUIObject(UIObject uiObject)
    {
        // Each entry is cloned, so uiObjects holds templates, not the live objects.
        var instance = Instantiate(uiObject);
        instance.transform.SetParent(player.uiRoot.transform, false);
        instance.Init(player, this);
    }
}
