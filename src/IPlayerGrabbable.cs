/// <summary>
/// Paired notices for when a Player grabs or releases the implementer.
/// </summary>
public interface IPlayerGrabbable
{
    void OnGrabbedByPlayer(Player grabbedBy);
    void OnReleasedByPlayer(Player releasedBy);
}
