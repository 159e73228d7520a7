// Stand-in for the Unity editor's play-mode and pause hooks. The host raises them by invoking the
// delegates.
using System;

namespace UnityEditor {
    public enum PauseState {
        Paused,
        Unpaused
    }

    public enum PlayModeStateChange {
        EnteredEditMode,
        ExitingEditMode,
        EnteredPlayMode,
        ExitingPlayMode
    }

    public static class EditorApplication {
        public static Action<PlayModeStateChange> playModeStateChanged = null;
        public static Action<PauseState> pauseStateChanged = null;
    }
}
