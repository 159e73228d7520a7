using UnityEngine;

/// <summary>
/// The game-over screen; its button goes back to the new-game menu.
/// </summary>
public class MenuGameOver : MonoBehaviour {
    private MainCntrl mainCntrl = null;

    public void SetMainCntrl(MainCntrl mainCntrl) {
        this.mainCntrl = mainCntrl;
    }

    public void OnClick() {
        this.mainCntrl.ChangeStateMainMenu();
    }
}
