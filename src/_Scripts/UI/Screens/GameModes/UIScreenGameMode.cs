/*
 * Base for game mode screens, requiring pause and resume handlers.
 */
namespace SBM.UI.Screens {
    public abstract class UIScreenGameMode : UIScreen
    {
        public abstract void OnGamePause();
        public abstract void OnGameResume();
    }
}
