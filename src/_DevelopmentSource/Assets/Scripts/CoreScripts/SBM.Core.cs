// Imported by UIScreenDeathmatch and UIScreenCarrotGrab; the core classes they use are global.
namespace SBM.Core { }
