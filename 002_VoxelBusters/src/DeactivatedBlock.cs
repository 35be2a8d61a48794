using UnityEngine;

/// <summary>
/// The grid cell a WorldBlock leaves where it is split by Deactivate; it is placed beside the
/// block's remaining parts and has no behaviour of its own.
/// </summary>
public class DeactivatedBlock : MonoBehaviour
{
}
