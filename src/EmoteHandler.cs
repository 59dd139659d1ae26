/*
 * Plays alert, attack and death sounds through MasterAudio at this transform, using one timer to
 * space attack sounds and a flag that allows one alert until despawn.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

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
		// As Ship.Emote: the alert plays once per life, the attack at most once per delay.
		switch (emoteType)
		{
			case EmoteTypes.Alert:
				if (hasPlayedAlertEmote)
				{
					return;
				}

				MasterAudio.PlaySound3DFollowTransformAndForget(alertSound, transform, 1f, pitch);
				// The alert pushes the next attack sound back by two to three seconds.
				attackEmoteTimer += Random.Range(2f, 3f);
				hasPlayedAlertEmote = true;
				break;
			case EmoteTypes.Attack:
				if (attackEmoteTimer > 0)
				{
					return;
				}

				MasterAudio.PlaySound3DFollowTransformAndForget(attackSound, transform, 1f, pitch);
				// After an attack sound, the next one waits between 5 and 10 seconds.
				attackEmoteTimer = attackEmoteDelay + Random.Range(0f, attackEmoteDelay);
				break;
			case EmoteTypes.Death:
				MasterAudio.PlaySound3DFollowTransformAndForget(deathSound, transform, 1f, pitch);
				break;
		}
	}

	void OnDespawned()
	{
		hasPlayedAlertEmote = false;
		attackEmoteTimer = 0;
	}
	
	void Spawned()
	{
		// A random start of 0 to 5 seconds staggers the first attack sounds of objects spawned
		// together.
		attackEmoteTimer = Random.Range(0f, attackEmoteDelay);
	}
}
