/// <summary>
/// A button of the early controls screen (UIScreenSettingsControls) that starts assigning an input
/// to itself through UIScreenSettingsControls.BeginKeyBind. The screen only keeps a reference to it;
/// its behaviour is that of UIButton. (Superseded by UIButtonActionBinding.)
/// </summary>
public class UIButtonInputAssignment : UIButton
{
}
