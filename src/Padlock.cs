/*
 * Counting lock. Each Lock adds one and each Unlock removes one. onLocked fires only on the step
 * from 0 to 1, and onUnlocked only on the step from 1 to 0.
 */
using System;

public class Padlock
{
	int locks;
	Action onLocked, onUnlocked;

	public Padlock(Action onLocked, Action onUnlocked)
	{
		this.onLocked = onLocked;
		this.onUnlocked = onUnlocked;
	}

	public bool IsLocked { get { return locks > 0; } }
	public int LockCount { get { return locks; } }

	public void Lock()
	{
		locks++;
		if (locks == 1) onLocked?.Invoke();
	}

	public void Unlock()
	{
		// Unlock calls made at zero are ignored, so the count never goes negative.
		if (locks <= 0) return;
		locks--;
		if (locks == 0) onUnlocked?.Invoke();
	}
}
