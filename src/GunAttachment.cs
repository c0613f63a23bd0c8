using UnityEngine;

/// <summary>
/// A swappable part of a gun model. The parts shown in the authored model are the gun's default
/// ones; Gun shows the others when its descriptor calls for them.
/// </summary>
public class GunAttachment : MonoBehaviour
{
	public enum Type
	{
		/// <summary>
		/// Shown by magazine size: the default magazine for the base capacity, the others for a
		/// larger one.
		/// </summary>
		MAGAZINE,
		/// <summary>
		/// Shown only on a silenced gun.
		/// </summary>
		SILENCER
	}

	[SerializeField]
	public Type type;
}
