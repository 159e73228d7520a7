/*
 * Owns one GameObjectManager, made in the constructor and kept for the handler's life, and hands
 * it out along with its player character, which it can also give back already cast to the Unity
 * wrapper. Report writes the manager's name table, its two object tables and the player character
 * to the log, one line per row.
 */
using System.Collections.Generic;

namespace com.middlemind.Eds3.unity {
    /// <summary>
    /// Holds one game object manager; MainCntrl makes a new handler, and so a new, empty manager,
    /// for each game.
    /// </summary>
    public class HandleGameObjectManagerUnity : HandleGameObjectManager {
        private MainCntrl mainCntrl = null;
        private GameObjectManager gom = null;

        public HandleGameObjectManagerUnity(MainCntrl mainCntrl) {
            this.mainCntrl = mainCntrl;
            this.gom = new GameObjectManager();
        }

        public GameObjectManager GetGameObjectManager() {
            return this.gom;
        }

        public void SetPlayerChar(GameObjectWrapperUnity gowu) {
            this.gom.SetPlayerChar(gowu);
        }

        public GameObjectWrapper GetPlayerChar() {
            return this.gom.GetPlayerChar();
        }

        /// <summary>
        /// The cast passes a null player character through as null, but throws InvalidCastException
        /// if the manager's player character was set elsewhere as a wrapper of another type.
        /// </summary>
        public GameObjectWrapperUnity GetPlayerCharUnity() {
            return (GameObjectWrapperUnity)this.gom.GetPlayerChar();
        }

        /// <summary>
        /// Writes the name table, then each object with its table, through Utils.wr.
        /// </summary>
        public void Report() {
            // The player id comes from MainCntrl, so it is the one the server gave, or whatever
            // MainCntrl holds before that.
            Utils.wr("Report: PlayerId: " + this.mainCntrl.playerId);
            foreach (KeyValuePair<string, int> entry in this.gom.GetNameToGameObjectId()) {
                Utils.wr("Name: " + entry.Key + " Id: " + entry.Value);
            }
            this.Report("Object", this.gom.GetGameObjects().Values);
            this.Report("NetworkObject", this.gom.GetNetworkGameObjects().Values);
            // The player character is printed only when one is set, wrapped in a one-element array
            // so the same overload formats it like the table rows.
            if (this.gom.GetPlayerChar() != null) {
                this.Report("PlayerChar", new GameObjectWrapper[] { this.gom.GetPlayerChar() });
            }
        }

        /// <summary>
        /// Prints one line per wrapper, prefixed with the table's name; an empty collection prints
        /// nothing.
        /// </summary>
        private void Report(string table, IEnumerable<GameObjectWrapper> gows) {
            foreach (GameObjectWrapper gow in gows) {
                Utils.wr(table + ": Id: " + gow.GetId() +
                    " PlayerId: " + gow.GetPlayerId() +
                    " TypeId: " + gow.GetTypeId() +
                    " Mode: " + gow.GetMode() +
                    " Position: " + gow.GetX() + " " + gow.GetY() + " " + gow.GetZ());
            }
        }
    }
}
