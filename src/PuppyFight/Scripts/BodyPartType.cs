// In the order of PlayerBody's bp_* fields.
public enum BodyPartType
{
    Ears, Head, Chest, Arm_Upper_R, Arm_Upper_L, Arm_Lower_R, Arm_Lower_L,
    Hips, Tail, Thigh_R, Thigh_L, Shin_R, Shin_L
}
