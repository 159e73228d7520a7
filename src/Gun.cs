using com.middlemind.Eds3;
using com.middlemind.Eds3.unity;
using UnityEngine;

/// <summary>
/// The gun of a player. The local player's gun fires on Fire1; a remote player's copy fires when
/// MainCntrl sees that player's bullet arrive.
/// </summary>
public class Gun : MonoBehaviour {
    public bool isPlayerChar = false;
    public GameObject bulletPrefab = null;
    public int playerId = -1;
    // In network mode a bullet is sent to the server; a copy fired for a remote player is not.
    public bool useNetworkMode = true;
    private float bulletSpeed = 20.0f;
    private MainCntrl mainCntrl = null;

    public void SetMainCntrl(MainCntrl mainCntrl) {
        this.mainCntrl = mainCntrl;
    }

    void Update() {
        if (this.isPlayerChar && this.mainCntrl.pauseGameAction == false && Input.GetButtonDown("Fire1")) {
            this.FireBullet(-1);
        }
    }

    /// <summary>
    /// The bullet is made here; MainCntrl wraps and registers it in its next Update.
    /// </summary>
    public void FireBullet(int id) {
        GameObject bullet = UnityEngine.Object.Instantiate<GameObject>(this.bulletPrefab);
        bullet.transform.position = this.transform.position;
        bullet.transform.rotation = this.transform.rotation;
        GameObjectMarkerUnity gmu = bullet.AddComponent<GameObjectMarkerUnity>();
        Rigidbody rigidbody = bullet.GetComponent<Rigidbody>();
        if (rigidbody != null) {
            rigidbody.velocity = this.transform.forward * this.bulletSpeed;
        }
        string method = this.useNetworkMode ? "AddBulletToSceneNetwork" : "AddBulletToScene";
        this.mainCntrl.AddMessage(new MethodMessageWrapper(method, new object[] { this.bulletPrefab, bullet, this.useNetworkMode, this.playerId, gmu, id }));
    }
}
