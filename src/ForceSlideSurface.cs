using UnityEngine;

/// <summary>
/// A map or another mod puts this on a collider, or a parent of one. While it is enabled, anyone standing on it
/// is made to slide at least minSpeed. PlayerSlide.Update looks for it on the ground under the player.
/// </summary>
public class ForceSlideSurface : MonoBehaviour
{
    public float minSpeed = 4f;
}
