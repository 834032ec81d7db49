public enum Team
{
    Red,
    Blue,
    None,
    Orange = Red // the name BasketballHoop.cs gives the first team
}
