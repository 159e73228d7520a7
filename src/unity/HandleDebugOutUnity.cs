namespace com.middlemind.Eds3.unity {
    /// <summary>
    /// The client's debug lines go to the game's log.
    /// </summary>
    public class HandleDebugOutUnity : HandleDebugOut {
        public void Write(string s) {
            Utils.wr(s);
        }
    }
}
