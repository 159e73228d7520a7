namespace com.middlemind.Eds3.unity {
    /// <summary>
    /// Runs on the client's thread, so it reaches the game only through public fields and queued
    /// messages that the next Update carries out.
    /// </summary>
    public class HandleEds3ClientCommUnity : HandleEds3ClientComm {
        private MainCntrl mainCntrl = null;

        public HandleEds3ClientCommUnity(MainCntrl mainCntrl) {
            this.mainCntrl = mainCntrl;
        }

        public void HandleSeed(int seed) {
            this.mainCntrl.dunGenSeed = seed;
            this.mainCntrl.AddMessage(new MethodMessageWrapper("ChangeState", new object[] { (int)MainCntrl.GameState.STATE_SPAWN_ID }));
        }

        public void HandlePlayerId(int playerId) {
            this.mainCntrl.playerId = playerId;
            this.mainCntrl.AddMessage(new MethodMessageWrapper("AddPlayerCharToScene", new object[0]));
            this.mainCntrl.AddMessage(new MethodMessageWrapper("ChangeState", new object[] { (int)MainCntrl.GameState.STATE_IN_GAME }));
        }
    }
}
