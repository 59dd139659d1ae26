/*
 * Base for objects a ship can interact with, after checking whether it may.
 */
using UnityEngine;

public abstract class Interactable : MonoBehaviour {

  public abstract string Label { get; }
  public abstract string Description { get; }

  public abstract bool IsInteractable(Ship interactor);
  public abstract void Interact(Ship interactor);

}
