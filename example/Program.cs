using System;
using UnityEngine;
using UnityEngine.InputSystem;

// The local player sprints on the floor, presses the slide key, and the frames run until the slide ends.
var host = new Host();
Host.Sprint(true);
host.Frames(50);
Host.Key(Key.LeftCtrl, true);
host.Frames(1);
Host.Key(Key.LeftCtrl, false);
Host.Sprint(false);

float start = Time.time;
Vector3 from = host.Local.transform.position;
Console.WriteLine("time  position              speed  sliding");
for (int frame = 0; host.Slide.sliding && frame < 1000; frame++)
{
    if (frame % 5 == 0) Console.WriteLine($"{Time.time - start,4:F1}  {host.Local.transform.position,-20}  {host.Slide.GetSlideSpeed(),5:F2}  {host.Slide.sliding}");
    host.Frames(1);
}
Console.WriteLine($"{Time.time - start,4:F1}  {host.Local.transform.position,-20}  {host.Slide.GetSlideSpeed(),5:F2}  {host.Slide.sliding}");
Console.WriteLine($"The slide lasted {Time.time - start:F2} s and went {Vector3.Distance(from, host.Local.transform.position):F2} m.");
