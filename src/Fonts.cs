/// <summary>
/// The fonts of the font dropdown, in its order; "&lt;name&gt; SDF" is the font asset's name.
/// </summary>
public enum Fonts
{
    LiberationSans,
    Arial,
    Roboto,
    Courier,
}
