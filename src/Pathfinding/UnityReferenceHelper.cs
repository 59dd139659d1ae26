using Pathfinding.Util;
using UnityEngine;

namespace Pathfinding
{
	/// <summary>
	/// Gives this object a GUID that is unique among the reference helpers in the scene.
	/// </summary>
	[ExecuteInEditMode]
	[HelpURL("http://arongranberg.com/astar/docs/class_pathfinding_1_1_unity_reference_helper.php")]
	public class UnityReferenceHelper : MonoBehaviour
	{
		[HideInInspector]
		[SerializeField]
		private string guid;

		public string GetGUID()
		{
			return guid;
		}

		public void Awake()
		{
			Reset();
		}

		/// <summary>
		/// Runs from Awake and when the component is added or reset in the editor. An existing GUID
		/// is kept unless another helper in the scene holds the same one, as after duplicating the
		/// object.
		/// </summary>
		public void Reset()
		{
			if (string.IsNullOrEmpty(guid))
			{
				guid = Guid.NewGuid().ToString();

				Debug.Log("Created new GUID - " + guid);
			}
			else
			{
				//Search all other UnityReferenceHelpers and make sure they have different GUIDs
				foreach (UnityReferenceHelper urh in FindObjectsOfType(typeof(UnityReferenceHelper)) as UnityReferenceHelper[])
				{
					if (urh != this && guid == urh.guid)
					{
						guid = Guid.NewGuid().ToString();
						Debug.Log("Created new GUID - " + guid);
						return;
					}
				}
			}
		}
	}
}
