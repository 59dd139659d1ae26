using UnityEngine;

public class EmoteHandler : MonoBehaviour 
{
	public string alertSound;
	public string attackSound;
	public string deathSound;
	private bool hasPlayedAlertEmote;

	private float attackEmoteTimer;
	
	[Range(0, 3)]
	public float pitch = 1;
	float attackEmoteDelay = 5f;

	private void LateUpdate()
	{
		if (attackEmoteTimer > 0)
		{
			attackEmoteTimer -= Time.deltaTime;
		}
	}

	public void Emote(EmoteTypes emoteType)
	{
	}

	/// <summary>
	/// Clears state so pooled instances start fresh.
	/// </summary>
	void OnDespawned()
	{
		hasPlayedAlertEmote = false;
		attackEmoteTimer = 0;
	}
	
	void Spawned()
	{
		// A random initial delay keeps spawned units from emoting together.
		attackEmoteTimer = Random.Range(0f, attackEmoteDelay);
	}
}
