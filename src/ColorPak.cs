/*
 * Asset made in the editor that pairs a primary and a secondary SColor, exposed read-only.
 */
using UnityEngine;

[CreateAssetMenu]
public class ColorPak : ScriptableObject {
	[SerializeField]
	private SColor _primary;
	[SerializeField]
	private SColor _secondary;

	public SColor Primary {
		get { return _primary; }
	}

	public SColor Secondary {
		get { return _secondary; }
	}
}
