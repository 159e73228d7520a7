using UnityEngine;

namespace com.middlemind.Eds3.unity {
    /// <summary>
    /// Links a scene object back to its wrapper and to the name it is registered under.
    /// </summary>
    public class GameObjectMarkerUnity : MonoBehaviour {
        public GameObjectWrapperUnity gowu = null;
        public string objName = null;
    }
}
