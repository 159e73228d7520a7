using com.middlemind.Eds3.unity;
using UnityEngine;

/// <summary>
/// Steers the local player and notices what hits it. Remote players' copies carry it too, but only
/// the local player's is marked isPlayerChar and linked to MainCntrl.
/// </summary>
public class PlayerController : MonoBehaviour {
    public bool isPlayerChar = false;
    private float speed = 5.0f;
    private MainCntrl mainCntrl = null;

    public void SetMainCntrl(MainCntrl mainCntrl) {
        this.mainCntrl = mainCntrl;
    }

    void Update() {
        if (this.isPlayerChar == false) {
            return;
        }
        if (this.mainCntrl.health <= 0) {
            this.mainCntrl.isDead = true;
        }
        if (this.mainCntrl.pauseGameAction) {
            return;
        }
        Vector3 move = new Vector3(Input.GetAxis("Horizontal"), 0.0f, Input.GetAxis("Vertical"));
        this.transform.position = this.transform.position + move * (this.speed * Time.deltaTime);
    }

    /// <summary>
    /// Another player's bullet records a hit; the HIT entry it makes is counted when it comes back
    /// from the server.
    /// </summary>
    void OnCollisionEnter(Collision collision) {
        if (this.isPlayerChar == false) {
            return;
        }
        GameObjectMarkerUnity gmu = collision.gameObject.GetComponent<GameObjectMarkerUnity>();
        if (gmu != null && gmu.gowu != null &&
            gmu.gowu.GetTypeId() == (int)MainCntrl.GameObjectWrapperUnityTypeId.PROJECTILE &&
            gmu.gowu.GetPlayerId() != this.mainCntrl.playerId) {
            this.mainCntrl.AppendBulletHit(new Hit(gmu.gowu.GetPlayerId(), this.mainCntrl.playerId));
            this.mainCntrl.isHit = true;
        }
    }
}
