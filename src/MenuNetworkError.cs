using UnityEngine;

/// <summary>
/// The network-error screen; its button goes back to the new-game menu.
/// </summary>
public class MenuNetworkError : MonoBehaviour {
    private MainCntrl mainCntrl = null;

    public void SetMainCntrl(MainCntrl mainCntrl) {
        this.mainCntrl = mainCntrl;
    }

    public void OnClick() {
        this.mainCntrl.ChangeStateMainMenu();
    }
}
