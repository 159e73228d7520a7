using UnityEngine;

/// <summary>
/// The new-game menu; its button starts the connection.
/// </summary>
public class MenuNewGame : MonoBehaviour {
    private MainCntrl mainCntrl = null;

    public void SetMainCntrl(MainCntrl mainCntrl) {
        this.mainCntrl = mainCntrl;
    }

    /// <summary>
    /// The button: connecting starts on entering STATE_DUN_GEN_SEED.
    /// </summary>
    public void OnClick() {
        this.mainCntrl.ChangeState(MainCntrl.GameState.STATE_DUN_GEN_SEED);
    }
}
