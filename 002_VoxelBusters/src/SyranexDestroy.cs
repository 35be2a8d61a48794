using UnityEngine;

/// <summary>
/// Runs in Awake, so in Syranex builds this object is removed before its Start.
/// </summary>
public class SyranexDestroy : MonoBehaviour {
	void Awake()
	{
		if(BuildSettings.syranexBuild)
		{
			Destroy(gameObject);
		}
	}
}
