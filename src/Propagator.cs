/*
 * Declares an Entity subclass that adds no members of its own.
 */
using UnityEngine;

public class Propagator : Entity
{

}
