/// <summary>
/// Values are implicit, starting at 0, so inserting a member renumbers every member after it.
/// </summary>
public enum VoiceType
{
    Silence, // first: default(VoiceType) may cut into a playing scream (Player.PlayVoiceSound)
    Impact,
    ImpaleLethal,
    ImpaleNonLethal,
    JumpFail,
    JumpSuccess,
    ScreamLong,
    ScreamShort,
    Jump,
    Grunt
}
