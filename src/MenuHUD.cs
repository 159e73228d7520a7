using UnityEngine;

/// <summary>
/// The in-game HUD; MainCntrl writes its texts.
/// </summary>
public class MenuHUD : MonoBehaviour {
    private MainCntrl mainCntrl = null;

    public void SetMainCntrl(MainCntrl mainCntrl) {
        this.mainCntrl = mainCntrl;
    }
}
