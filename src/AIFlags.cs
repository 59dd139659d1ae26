using System;

/// <summary>
/// Behaviour switches of an AI profile, set in the AIData asset.
/// </summary>
[Serializable]
public class AIFlags
{
	public bool melee, kamikazi, minelayer, afterburn, advancedMovement, preciseAim, flanker, backstabber;
	public bool weaponKnowledge, attackMines, ramMines, dodgeMine, dodgeHoming, dodgePrimary, dodgeSecondary;
	public bool ignoresFriendlyFire, suppress, surrenders, readNetwork, updateNetwork;
}
