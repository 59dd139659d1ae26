// Stand-in for UnityEngine's inspector and serialization attributes (markers; SerializeField and RequireComponent are read by the stand-in).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public abstract class PropertyAttribute : Attribute { }

	public sealed class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	public sealed class ColorUsageAttribute : PropertyAttribute
	{
		/// <summary>
		/// The arguments are dropped, unlike Unity, which keeps them in fields.
		/// </summary>
		public ColorUsageAttribute(bool showAlpha, bool hdr, float minBrightness, float maxBrightness, float minExposureValue, float maxExposureValue) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class HelpURLAttribute : Attribute
	{
		public HelpURLAttribute(string url) { }
	}

	// AddComponent adds the named components first (the stand-ins use it, e.g. UI graphics need a RectTransform).
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		/// <summary>
		/// The old name is dropped, unlike Unity, which keeps it as oldName and loads data saved
		/// under that name into the field.
		/// </summary>
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}
