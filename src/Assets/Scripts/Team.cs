/// <summary>
/// Team values; None sits between Blue and Orange, so Orange is 3.
/// </summary>
public enum Team
{
    Red,
    Blue,
    None,
    Orange
}
