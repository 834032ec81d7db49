// Imported by UIScreenDeathmatch and UIScreenCarrotGrab; the UI elements they use are global.
namespace SBM.UI.Elements { }
