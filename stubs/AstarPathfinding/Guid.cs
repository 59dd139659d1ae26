// Stand-in for Pathfinding.Util.Guid (A* Pathfinding Project): a random 128-bit id.
namespace Pathfinding.Util
{
	public struct Guid
	{
		System.Guid value;

		public static Guid NewGuid()
		{
			return new Guid { value = System.Guid.NewGuid() };
		}

		public override string ToString()
		{
			return value.ToString("N");
		}
	}
}
