// Small replacement of the Eds3 networking library: the object manager's tables and the handler
// interfaces that the client calls and the game's adapters implement.
using System.Collections.Generic;

namespace com.middlemind.Eds3 {
    public class GameObjectManager {
        private Dictionary<int, GameObjectWrapper> gameObjects = new Dictionary<int, GameObjectWrapper>();
        private Dictionary<int, GameObjectWrapper> networkGameObjects = new Dictionary<int, GameObjectWrapper>();
        private Dictionary<int, GameObjectWrapper> inNetworkGameObjects = new Dictionary<int, GameObjectWrapper>();
        private Dictionary<string, int> nameToGameObjectId = new Dictionary<string, int>();
        private GameObjectWrapper playerChar = null;
        private HandleGameObjectWrapperSerialization serializationHandler = null;

        public Dictionary<int, GameObjectWrapper> GetGameObjects() {
            return this.gameObjects;
        }

        public Dictionary<int, GameObjectWrapper> GetNetworkGameObjects() {
            return this.networkGameObjects;
        }

        /// <summary>
        /// Filled by the client's thread under a lock on its Values, emptied by the game the same
        /// way.
        /// </summary>
        public Dictionary<int, GameObjectWrapper> GetInNetworkGameObjects() {
            return this.inNetworkGameObjects;
        }

        public Dictionary<string, int> GetNameToGameObjectId() {
            return this.nameToGameObjectId;
        }

        public void AddGameObject(GameObjectWrapper w, bool isNetwork) {
            w.SetIsNetworkObject(isNetwork);
            if (isNetwork) {
                this.networkGameObjects[w.GetId()] = w;
            } else {
                this.gameObjects[w.GetId()] = w;
            }
        }

        public void RegisterGameObjectName(string name, int id) {
            this.nameToGameObjectId[name] = id;
        }

        public GameObjectWrapper GetPlayerChar() {
            return this.playerChar;
        }

        public void SetPlayerChar(GameObjectWrapper w) {
            w.SetIsPlayerCharacter(true);
            this.playerChar = w;
        }

        public HandleGameObjectWrapperSerialization GetSerializationHandler() {
            return this.serializationHandler;
        }

        public void SetSerializationHandler(HandleGameObjectWrapperSerialization h) {
            this.serializationHandler = h;
        }
    }

    public interface HandleDebugOut {
        void Write(string s);
    }

    public interface HandleGameObjectManager {
        GameObjectManager GetGameObjectManager();
    }

    public interface HandleEds3ClientComm {
        void HandleSeed(int seed);
        void HandlePlayerId(int playerId);
    }

    /// <summary>
    /// One batch of wrappers to one line of text and back.
    /// </summary>
    public interface HandleGameObjectWrapperSerialization {
        string Serialize(List<GameObjectWrapper> batch);
        List<GameObjectWrapper> Deserialize(string line);
    }
}
