/// <summary>
/// For In, UIRectLerper moves towards the shown pose; for Out, towards the hidden pose.
/// </summary>
public enum LerpType { In, Out }
