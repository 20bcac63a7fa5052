/// <summary>
/// The ground kinds a slide tells apart. Values run 0, 1, 2… in declared order, and each one indexes the
/// per-surface arrays and row i of SlideConfig's surface table. Concrete is 0, the neutral field default, and
/// None, last, makes no dust.
/// </summary>
public enum SlideSurface
{
    Concrete,
    Dirt,
    Gravel,
    Metal,
    Wood,
    Snow,
    Rock,
    Carpet,
    Water,
    Grass,
    None
}
