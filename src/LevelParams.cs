/*
 * Serializable pair of the environment set and the room environment used for a level.
 */
using System;

[Serializable]
public class LevelParams
{
    public EnvironmentSet environment;
    public RoomEnvironment roomEnvironment;
}
