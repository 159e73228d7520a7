using UnityEngine;

namespace com.middlemind.Eds3.unity {
    /// <summary>
    /// A wrapper that also knows its prefab, its scene instance, its rigidbody and, for a remote
    /// player's copy, its gun.
    /// </summary>
    public class GameObjectWrapperUnity : GameObjectWrapperDefault {
        private GameObject go = null;
        private GameObject instance = null;
        private Rigidbody rigidbody = null;
        private Gun gun = null;

        /// <summary>
        /// The id is random, so the wrappers of two clients do not share one. Gravity is applied by
        /// MainCntrl, so the flag is not kept.
        /// </summary>
        public GameObjectWrapperUnity(GameObject go, bool enableGravity) {
            this.go = go;
            this.SetId(System.Random.Shared.Next());
        }

        public GameObjectWrapperUnity(GameObject go, bool enableGravity, int playerId) : this(go, enableGravity) {
            this.SetPlayerId(playerId);
        }

        public GameObjectWrapperUnity(GameObjectWrapper w) : base(w) {
        }

        public GameObject GetGO() {
            return this.go;
        }

        public void SetGO(GameObject go) {
            this.go = go;
        }

        public GameObject GetInstance() {
            return this.instance;
        }

        public void SetInstance(GameObject instance) {
            this.instance = instance;
        }

        public void SetRigidbody(Rigidbody rigidbody) {
            this.rigidbody = rigidbody;
        }

        public Gun GetGun() {
            return this.gun;
        }

        public void SetGun(Gun gun) {
            this.gun = gun;
        }
    }
}
