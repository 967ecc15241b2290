using UnityEngine;

/// <summary>
/// Holds the kitchen's room colliders; the room only keeps a reference to it.
/// </summary>
public class RoomCollidersController : MonoBehaviour
{
}
