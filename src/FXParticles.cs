/*
 * Wraps a ParticleSystem added in Awake and set up for manual emission only: no play on awake, no
 * loop, zero start speed, emission and shape off. The properties read and write single main-module
 * values. Two of them switch their module on or off from the value given. When SizeDecay is
 * positive, LateUpdate copies live particles into a shared static buffer each frame, shrinks them,
 * and writes them back. Reset restarts the system from time zero.
 */
using UnityEngine;

public class FXParticles : MonoBehaviour
{
	public ParticleSystem System { get; private set; }

	public ParticleSystemRenderer Renderer { get; private set; }

	/// <summary>
	/// Count filled by the last GetBuffer; SetBuffer writes back exactly that many entries.
	/// </summary>
	protected int ParticleCount { get; private set; }

	public float Lifetime
	{
		get
		{
			return System.main.startLifetime.constant;
		}
		set
		{
			ParticleSystem.MainModule main = System.main;
			main.startLifetime = value;
		}
	}

	public float Size
	{
		get
		{
			return System.main.startSize.constant;
		}
		set
		{
			ParticleSystem.MainModule main = System.main;
			main.startSize = value;
		}
	}

	/// <summary>
	/// Size lost per second by each particle; zero or less turns off the per-frame buffer pass.
	/// </summary>
	public float SizeDecay { get; set; }

	public Vector2Int AnimationTiles
	{
		get
		{
			ParticleSystem.TextureSheetAnimationModule textureSheetAnimation = System.textureSheetAnimation;
			return new Vector2Int(textureSheetAnimation.numTilesX, textureSheetAnimation.numTilesY);
		}
		set
		{
			ParticleSystem.TextureSheetAnimationModule textureSheetAnimation = System.textureSheetAnimation;
			textureSheetAnimation.numTilesX = value.x;
			textureSheetAnimation.numTilesY = value.y;
			// A tile count of (0,0) switches the texture sheet animation off.
			textureSheetAnimation.enabled = value != Vector2Int.zero;
		}
	}

	public float Drag
	{
		get
		{
			return System.limitVelocityOverLifetime.drag.constant;
		}
		set
		{
			ParticleSystem.LimitVelocityOverLifetimeModule limitVelocityOverLifetime = System.limitVelocityOverLifetime;
			limitVelocityOverLifetime.drag = value;
			// Drag of zero or less disables the limit-velocity module.
			limitVelocityOverLifetime.enabled = value > 0f;
		}
	}

	public Color Color
	{
		get
		{
			return System.main.startColor.color;
		}
		set
		{
			ParticleSystem.MainModule main = System.main;
			main.startColor = value;
		}
	}

	public ParticleSystemScalingMode ScalingMode
	{
		get
		{
			return System.main.scalingMode;
		}
		set
		{
			ParticleSystem.MainModule main = System.main;
			main.scalingMode = value;
		}
	}

	public ParticleSystemSimulationSpace SimulationSpace
	{
		get
		{
			return System.main.simulationSpace;
		}
		set
		{
			ParticleSystem.MainModule main = System.main;
			main.simulationSpace = value;
		}
	}

	private bool UseBuffer
	{
		get
		{
			return SizeDecay > 0f;
		}
	}

	/// <summary>
	/// Static and shared by every instance and subclass; each user reads and writes it within one
	/// call, and GetParticles copies at most 2048 particles.
	/// </summary>
	protected static ParticleSystem.Particle[] particleBuffer = new ParticleSystem.Particle[2048];

	public static FXParticles Create(Vector3 pos, Quaternion rot, Transform parent)
	{
		FXParticles obj = new GameObject("FXParticles").AddComponent<FXParticles>();
		obj.transform.SetPositionAndRotation(pos, rot);
		obj.transform.parent = parent;
		return obj;
	}
	private void Awake()
	{
		System = base.gameObject.AddComponent<ParticleSystem>();
		// Adding a ParticleSystem also adds its ParticleSystemRenderer, which is why GetComponent
		// finds one here.
		Renderer = base.GetComponent<ParticleSystemRenderer>();
		ParticleSystem.MainModule main = System.main;
		main.playOnAwake = false;
		main.loop = false;
		main.startSpeed = 0f;
		ParticleSystem.EmissionModule emission = System.emission;
		emission.enabled = false;
		ParticleSystem.ShapeModule shape = System.shape;
		shape.enabled = false;
	}
	private void LateUpdate()
	{
		if (!UseBuffer)
		{
			return;
		}
		GetBuffer();
		if (SizeDecay > 0f)
		{
			for (int i = 0; i < ParticleCount; i++)
			{
				// Example: startSize 0.5, decay 2, deltaTime 0.1 gives 0.3. A result of zero or
				// less ends the particle instead of giving it a negative size.
				float size = particleBuffer[i].startSize - SizeDecay * Time.deltaTime;
				if (size <= 0f)
				{
					particleBuffer[i].remainingLifetime = 0f;
				}
				else
				{
					particleBuffer[i].startSize = size;
				}
			}
		}
		SetBuffer();
	}
	protected void GetBuffer()
	{
		ParticleCount = System.GetParticles(particleBuffer);
	}
	protected void SetBuffer()
	{
		System.SetParticles(particleBuffer, ParticleCount);
	}
	public void Reset()
	{
		System.Clear();
		// Simulating zero seconds with restart set rewinds the system to time zero before Play.
		System.Simulate(0f, false, true);
		System.Play();
	}
}
