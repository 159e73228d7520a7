using com.middlemind.Eds3.unity;
using UnityEngine;

/// <summary>
/// Sits on the arena's walls: a bullet that touches it is destroyed and taken out of the manager.
/// </summary>
public class Destroyer : MonoBehaviour {
    private MainCntrl mainCntrl = null;

    public void SetMainCntrl(MainCntrl mainCntrl) {
        this.mainCntrl = mainCntrl;
    }

    void OnCollisionEnter(Collision collision) {
        GameObjectMarkerUnity gmu = collision.gameObject.GetComponent<GameObjectMarkerUnity>();
        if (gmu != null && gmu.gowu != null &&
            gmu.gowu.GetTypeId() == (int)MainCntrl.GameObjectWrapperUnityTypeId.PROJECTILE) {
            GameObject.Destroy(collision.gameObject);
            this.mainCntrl.RemoveDestroyedObjectFromScene(collision.gameObject);
        }
    }
}
