/*
 * Base for pooled game objects that hold a numeric ID while spawned and can be looked up by it
 * through a static registry. OnSpawned registers the entity under the next counter value.
 * OnDespawned or destruction removes it and sets ID to -1.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Entity : MonoBehaviour {

  //--Data---------------------------------------
  public int ID { get; private set; }

  private static int nextID;
  //----------------------------------------------
  protected Entity() { }

  private static Dictionary<int, Entity> Entities { get { return _entities; } }

  protected virtual PoolHelper.Types Pool { get { return PoolHelper.Types.Entities; } }

  //----------------------------------------------
  public bool IsSleeping => !gameObject.activeSelf;

  //----------------------------------------------
  public static Entity Get(int id) {
    Entity e = null;
    // An unknown ID leaves e at null, so callers get null rather than an exception.
    Entities.TryGetValue(id, out e);
    return e;
  }

  public static void Clear() {
    nextID = 0;
    Entities.Clear();
  }

  //----------------------------------------------
  private void Register() {
    ID = nextID;
    // After int.MaxValue the counter wraps to 0, and Dictionary.Add throws if the reused ID is
    // still registered.
    if (nextID == int.MaxValue) {
      nextID = 0;
    } else {
      nextID++;
    }
    Entities.Add(ID, this);
  }

  private void Unregister() {
    Entities.Remove(ID);
    ID = -1;
  }

  //----------------------------------------------
  public virtual void Sleep() {
    gameObject.SetActive(false);
  }

  public virtual void Wake() {
    gameObject.SetActive(true);
  }

  public void Despawn() {
    PoolHelper.Get(Pool).Despawn(transform);
  }

  protected virtual void OnSpawned() {
    Register();
  }

  protected virtual void OnDespawned() {
    Unregister();
  }

  /// <summary>
  /// Also unregisters on destroy, and Dictionary.Remove on an ID that was already removed does
  /// nothing.
  /// </summary>
  private void OnDestroy() {
    Unregister();
  }

  //----------------------------------------------
  private static Dictionary<int, Entity> _entities = new Dictionary<int, Entity>();
}
