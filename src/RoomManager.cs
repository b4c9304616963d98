using UnityEngine;

/// <summary>
/// The game's room manager. currentDepth is the depth the player is at.
/// </summary>
public class RoomManager : MonoBehaviour
{
    public static int currentDepth;
}
