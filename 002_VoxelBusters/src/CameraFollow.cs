using UnityEngine;

/// <summary>
/// Keeps the camera over the followed character: after each frame's movement it takes the
/// target's x and y and keeps its own depth.
/// </summary>
public class CameraFollow : MonoBehaviour
{
	Transform target;

	public void StartFollowing(Transform newTarget)
	{
		target = newTarget;
	}

	public void StopFollowing()
	{
		target = null;
	}

	void LateUpdate()
	{
		// A destroyed target compares equal to null, so the camera stays where it was.
		if (target == null)
			return;

		Vector3 newPosition = target.position;
		newPosition.z = transform.position.z;
		transform.position = newPosition;
	}
}
