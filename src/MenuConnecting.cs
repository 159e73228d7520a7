using UnityEngine;

/// <summary>
/// The connecting screen, shown while the seed and the player id are awaited.
/// </summary>
public class MenuConnecting : MonoBehaviour {
    private MainCntrl mainCntrl = null;

    public void SetMainCntrl(MainCntrl mainCntrl) {
        this.mainCntrl = mainCntrl;
    }
}
