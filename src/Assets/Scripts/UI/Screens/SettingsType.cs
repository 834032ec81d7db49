/// <summary>
/// Ten setting kinds, numbered 0 (Resolution) to 9 (VolumeSound) in order.
/// </summary>
public enum SettingsType
{
    Resolution, Fullscreen, Antialiasing, VSync, FrameLimit,
    ShadowQuality, ShadowResolution, AmbientOcclusion, VolumeMusic, VolumeSound
}
