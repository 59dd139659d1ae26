// Stand-in for UnityEngine.ParticleSystem and its modules: settings kept, no particles simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
	public enum ParticleSystemSimulationSpace { Local, World, Custom }
	public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
	public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
	public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
	public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }
	public enum ParticleSystemVertexStream { Position, Normal, Tangent, Color, UV, UV2, UV3, UV4, AnimBlend, AnimFrame, Center, VertexID, SizeX, SizeXY, SizeXYZ, Rotation, Rotation3D, RotationSpeed, RotationSpeed3D, Velocity, Speed }

	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class ParticleSystem : Component
	{
		[Serializable]
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin, constantMax, curveMultiplier;
			public AnimationCurve curve;

			public MinMaxCurve(float constant) : this()
			{
				constantMin = constantMax = constant;
			}

			public MinMaxCurve(float min, float max) : this()
			{
				mode = ParticleSystemCurveMode.TwoConstants;
				constantMin = min;
				constantMax = max;
			}

			public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
			{
				mode = ParticleSystemCurveMode.Curve;
				curveMultiplier = multiplier;
				this.curve = curve;
			}

			public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color color;
			public Gradient gradient;

			public MinMaxGradient(Color color) : this() { this.color = color; }

			public MinMaxGradient(Gradient gradient) : this()
			{
				mode = ParticleSystemGradientMode.Gradient;
				this.gradient = gradient;
			}

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
			public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
		}

		public struct Particle
		{
			public Vector3 position;
			public Color32 startColor;
			public float startSize, remainingLifetime;
		}

		public struct EmitParams
		{
			public Vector3 position, velocity;
			public Color32 startColor;
			public float startSize, startLifetime, rotation;
		}

		// Modules are classes held by the system, so a copy taken from ps.main writes back.
		[Serializable]
		public class MainModule
		{
			public bool loop = true, playOnAwake = true;
			public int maxParticles = 1000;
			public float simulationSpeed = 1f, startSizeMultiplier = 1f;
			public MinMaxCurve startLifetime = 5f, startSize = 1f, startSpeed = 5f, startRotation, gravityModifier;
			public MinMaxGradient startColor = Color.white;
			public ParticleSystemSimulationSpace simulationSpace;
			public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
		}

		[Serializable]
		public class EmissionModule
		{
			public bool enabled = true;
			public MinMaxCurve rateOverTime = 10f, rateOverDistance;
		}

		[Serializable]
		public class ShapeModule
		{
			public bool enabled = true;
			public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
			public float angle = 25f, radius = 1f;
			public Vector3 rotation;
		}

		[Serializable]
		public class ColorOverLifetimeModule
		{
			public bool enabled;
			public MinMaxGradient color;
		}

		[Serializable]
		public class SizeOverLifetimeModule
		{
			public bool enabled;
			public MinMaxCurve size;
		}

		[Serializable]
		public class RotationOverLifetimeModule
		{
			public bool enabled;
			public MinMaxCurve x;
		}

		[Serializable]
		public class LimitVelocityOverLifetimeModule
		{
			public bool enabled, multiplyDragByParticleSize, multiplyDragByParticleVelocity;
			public MinMaxCurve drag;
		}

		[Serializable]
		public class InheritVelocityModule
		{
			public bool enabled;
			public float curveMultiplier;
		}

		[Serializable]
		public class ExternalForcesModule
		{
			public bool enabled;
			public float multiplier = 1f;
		}

		[Serializable]
		public class TextureSheetAnimationModule
		{
			public bool enabled;
			public int numTilesX = 1, numTilesY = 1;
		}

		public MainModule main = new MainModule();
		public EmissionModule emission = new EmissionModule();
		public ShapeModule shape = new ShapeModule();
		public ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
		public SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();
		public RotationOverLifetimeModule rotationOverLifetime = new RotationOverLifetimeModule();
		public LimitVelocityOverLifetimeModule limitVelocityOverLifetime = new LimitVelocityOverLifetimeModule();
		public InheritVelocityModule inheritVelocity = new InheritVelocityModule();
		public TextureSheetAnimationModule textureSheetAnimation = new TextureSheetAnimationModule();
		public ExternalForcesModule externalForces = new ExternalForcesModule();

		public bool isPlaying { get; private set; }
		public Color startColor { get { return main.startColor.color; } set { main.startColor = value; } }

		/// <summary>
		/// Play and Stop only set isPlaying; the withChildren and stopBehavior arguments are
		/// ignored, so child systems are not touched and StopEmittingAndClear clears nothing,
		/// unlike Unity.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { isPlaying = false; }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		// No particles are simulated: only a playing looping system counts as alive.
		public bool IsAlive() { return isPlaying && main.loop; }
		public bool IsAlive(bool withChildren) { return IsAlive(); }
		/// <summary>
		/// Emit and Simulate have no effect here because no particles exist: nothing is spawned or
		/// advanced, while Unity spawns count particles or advances the system by t seconds.
		/// </summary>
		public void Emit(int count) { }
		public void Emit(EmitParams emitParams, int count) { }
		public void Simulate(float t) { }
		public void Simulate(float t, bool withChildren, bool restart) { }
		/// <summary>
		/// Always returns 0 and leaves the array as it was, where Unity copies the live particles
		/// into it and returns how many; SetParticles likewise stores nothing.
		/// </summary>
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }
	}

	public class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderSpace alignment;
		public float maxParticleSize = 0.5f;
		public float sortingFudge;
		List<ParticleSystemVertexStream> streams = new List<ParticleSystemVertexStream>();

		public void SetActiveVertexStreams(List<ParticleSystemVertexStream> streams)
		{
			this.streams = new List<ParticleSystemVertexStream>(streams);
		}
	}
}
