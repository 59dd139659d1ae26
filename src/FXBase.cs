/*
 * Base for pooled particle effects. Awake uses BlankSystem to choose between building an empty,
 * non-emitting particle system that subclasses fill by hand and using the one already on the
 * prefab. GetBuffer and SetBuffer copy particles through a single static 2048-slot buffer shared
 * by every effect, so a subclass must write back before another effect reads. On spawn the system
 * is reset and played. Detach stops emission, unparents the object and starts a 2 s countdown that
 * UpdateLifetime, when a subclass calls it, turns into Despawn.
 */
using UnityEngine;

public abstract class FXBase : MonoBehaviour {
	protected static ParticleSystem.Particle[] particleBuffer = new ParticleSystem.Particle[2048];
    
	protected float lifetime;
	protected ParticleSystem system;
	protected ParticleSystemRenderer renderer;
    public bool IsDespawned { get; private set; }
    protected virtual PoolHelper.Types Pool { get { return PoolHelper.Types.FX; } }
	protected int ParticleCount { get; private set; }
    protected virtual bool BlankSystem { get { return true; } }

	protected virtual void Awake ()
	{
		if (BlankSystem) {
			system = gameObject.AddComponent<ParticleSystem> ();
			renderer = gameObject.GetComponent<ParticleSystemRenderer> ();

			var main = system.main;
			main.playOnAwake = false;
			main.loop = false;
			main.startSpeed = 0;

			var emission = system.emission;
			emission.enabled = false;

			var shape = system.shape;
			shape.enabled = false;
		}
		else {
            system = gameObject.GetComponent<ParticleSystem>();
            renderer = gameObject.GetComponent<ParticleSystemRenderer>();
		}
	}

	void Reset ()
	{
        // Simulating zero time with restart set puts the system back at its start before it plays
        // again.
        system.Simulate(0, false, true);
        system.Play ();
	}

	protected void GetBuffer ()
	{
		// GetParticles fills at most the buffer's 2048 slots, and SetBuffer writes back exactly
		// the count read here.
		ParticleCount = system.GetParticles (particleBuffer);
	}

	protected void SetBuffer ()
	{
		system.SetParticles (particleBuffer, ParticleCount);
	}

	protected void UpdateLifetime ()
	{
		if (lifetime > 0) {
			lifetime -= Time.deltaTime;
			if (lifetime <= 0) {
				Despawn ();
			}
		}
	}

	public void Detach ()
	{
		system.Stop ();
		transform.parent = null;
		lifetime = 2f;
	}

	public virtual void Despawn ()
	{
        IsDespawned = true;
		system.Clear (true);
		transform.parent = null;
		PoolHelper.Get (Pool).Despawn (transform);
	}

    void OnSpawned()
    {
        IsDespawned = false;
        Reset();
    }

    void OnDetach()
    {
        Detach();
    }

	void OnDespawned () { 
        // The flag stops Despawn from running a second time when the pool despawns the object
        // directly instead of through Despawn.
        if (!IsDespawned) Despawn();
    }
}
