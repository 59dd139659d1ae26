// Stand-in for UnityEngine.UI layout components: values are kept, no layout is computed.
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : MonoBehaviour
	{
		public TextAnchor childAlignment;
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
		public bool childControlWidth = true;
		public bool childControlHeight = true;
		public bool childForceExpandWidth = true;
		public bool childForceExpandHeight = true;
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public Constraint constraint;
		public int constraintCount = 2;
	}

	public class LayoutElement : MonoBehaviour
	{
		public float minWidth = -1;
		public float minHeight = -1;
		public float preferredHeight = -1;
	}

	/// <summary>
	/// With no RequireComponent here, adding this adds no RectTransform, unlike Unity's ScrollRect,
	/// which requires one.
	/// </summary>
	public class ScrollRect : MonoBehaviour
	{
		public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

		public ScrollbarVisibility verticalScrollbarVisibility;
	}
}
