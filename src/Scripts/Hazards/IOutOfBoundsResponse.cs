/// <summary>
/// A single-method contract: implementers supply OutOfBoundsResponse, which takes no arguments and
/// returns nothing.
/// </summary>
public interface IOutOfBoundsResponse
{
    void OutOfBoundsResponse();
}
