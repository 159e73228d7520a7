// Small replacement of the Eds3 networking library: the wrapper that carries one game object's
// plain state between the game, the manager and the network.
namespace com.middlemind.Eds3 {
    public interface GameObjectWrapper {
        int GetId();
        void SetId(int id);
        int GetPlayerId();
        void SetPlayerId(int playerId);
        int GetTypeId();
        void SetTypeId(int typeId);
        int GetMode();
        void SetMode(int mode);
        float GetX();
        void SetX(float x);
        float GetY();
        void SetY(float y);
        float GetZ();
        void SetZ(float z);
        float GetRotX();
        void SetRotX(float rotX);
        float GetRotY();
        void SetRotY(float rotY);
        float GetRotZ();
        void SetRotZ(float rotZ);
        float GetRotW();
        void SetRotW(float rotW);
        long GetLastSerTimeStamp();
        void SetLastSerTimeStamp(long lastSerTimeStamp);
        bool GetIsNetworkObject();
        void SetIsNetworkObject(bool isNetworkObject);
        bool GetIsPlayerCharacter();
        void SetIsPlayerCharacter(bool isPlayerCharacter);
    }

    public class GameObjectWrapperDefault : GameObjectWrapper {
        /// <summary>
        /// Mode codes as they travel on the network.
        /// </summary>
        public enum GameObjectWrapperMode : int {
            ENUM_MOVABLE = 1,
            ENUM_HIT = 5,
            ENUM_DEAD = 6,
            ENUM_DELETED = 21
        }

        private int id = 0;
        private int playerId = 0;
        private int typeId = 0;
        private int mode = 0;
        private float x = 0;
        private float y = 0;
        private float z = 0;
        private float rotX = 0;
        private float rotY = 0;
        private float rotZ = 0;
        private float rotW = 1.0f;
        private long lastSerTimeStamp = 0;
        private bool isNetworkObject = false;
        private bool isPlayerCharacter = false;

        public GameObjectWrapperDefault() {
        }

        /// <summary>
        /// Copies the plain fields of another wrapper.
        /// </summary>
        public GameObjectWrapperDefault(GameObjectWrapper w) {
            this.id = w.GetId();
            this.playerId = w.GetPlayerId();
            this.typeId = w.GetTypeId();
            this.mode = w.GetMode();
            this.x = w.GetX();
            this.y = w.GetY();
            this.z = w.GetZ();
            this.rotX = w.GetRotX();
            this.rotY = w.GetRotY();
            this.rotZ = w.GetRotZ();
            this.rotW = w.GetRotW();
            this.lastSerTimeStamp = w.GetLastSerTimeStamp();
            this.isNetworkObject = w.GetIsNetworkObject();
            this.isPlayerCharacter = w.GetIsPlayerCharacter();
        }

        public static int Mode2Int(GameObjectWrapperMode mode) {
            return (int)mode;
        }

        public int GetId() {
            return this.id;
        }

        public void SetId(int id) {
            this.id = id;
        }

        public int GetPlayerId() {
            return this.playerId;
        }

        public void SetPlayerId(int playerId) {
            this.playerId = playerId;
        }

        public int GetTypeId() {
            return this.typeId;
        }

        public void SetTypeId(int typeId) {
            this.typeId = typeId;
        }

        public int GetMode() {
            return this.mode;
        }

        public void SetMode(int mode) {
            this.mode = mode;
        }

        public float GetX() {
            return this.x;
        }

        public void SetX(float x) {
            this.x = x;
        }

        public float GetY() {
            return this.y;
        }

        public void SetY(float y) {
            this.y = y;
        }

        public float GetZ() {
            return this.z;
        }

        public void SetZ(float z) {
            this.z = z;
        }

        public float GetRotX() {
            return this.rotX;
        }

        public void SetRotX(float rotX) {
            this.rotX = rotX;
        }

        public float GetRotY() {
            return this.rotY;
        }

        public void SetRotY(float rotY) {
            this.rotY = rotY;
        }

        public float GetRotZ() {
            return this.rotZ;
        }

        public void SetRotZ(float rotZ) {
            this.rotZ = rotZ;
        }

        public float GetRotW() {
            return this.rotW;
        }

        public void SetRotW(float rotW) {
            this.rotW = rotW;
        }

        public long GetLastSerTimeStamp() {
            return this.lastSerTimeStamp;
        }

        public void SetLastSerTimeStamp(long lastSerTimeStamp) {
            this.lastSerTimeStamp = lastSerTimeStamp;
        }

        public bool GetIsNetworkObject() {
            return this.isNetworkObject;
        }

        public void SetIsNetworkObject(bool isNetworkObject) {
            this.isNetworkObject = isNetworkObject;
        }

        public bool GetIsPlayerCharacter() {
            return this.isPlayerCharacter;
        }

        public void SetIsPlayerCharacter(bool isPlayerCharacter) {
            this.isPlayerCharacter = isPlayerCharacter;
        }
    }
}
