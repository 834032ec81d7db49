/// <summary>
/// A single parameterless hook, OnWorldReset, for implementers to handle.
/// </summary>
public interface IWorldResettable
{
    void OnWorldReset();
}
