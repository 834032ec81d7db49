/// <summary>
/// Packs one player's controls into three bytes: a signed roll axis, then jump and grab.
/// </summary>
[System.Serializable]
public struct PlayerInputState
{
    public sbyte Roll; // -127..127
    public byte Jump;
    public byte Grab;
}
