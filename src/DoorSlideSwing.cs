using UnityEngine;

/// <summary>
/// Makes the swing of a door that a slide opened run DoorOpenAnimSpeed times as fast. The door keeps this
/// component, which puts the animator's speed back once the swing is over.
/// </summary>
public class DoorSlideSwing : MonoBehaviour
{
    Animator animator;
    float normalSpeed, swingEndTime;

    /// <summary>
    /// The swing lasts as long as OpenDoor counts the door as still swinging, 0.9 s. travel is the slide's
    /// heading; the door's animation has no direction to take, so it isn't used.
    /// </summary>
    public static void Swing(DoorLock door, Vector3 travel)
    {
        Animator doorAnimator = door.GetComponent<AnimatedObjectTrigger>().triggerAnimator;
        DoorSlideSwing swing = door.GetComponent<DoorSlideSwing>();
        if (swing == null) swing = door.gameObject.AddComponent<DoorSlideSwing>();
        // A door still swinging keeps the speed it had before the first swing.
        if (swing.animator == null)
        {
            swing.animator = doorAnimator;
            swing.normalSpeed = doorAnimator.speed;
        }
        doorAnimator.speed = swing.normalSpeed * SlideConfig.DoorOpenAnimSpeed.Value;
        swing.swingEndTime = Time.time + 0.9f;
        swing.enabled = true;
    }

    void Update()
    {
        if (Time.time < swingEndTime) return;
        animator.speed = normalSpeed;
        animator = null;
        enabled = false;
    }
}
