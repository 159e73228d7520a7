/// <summary>
/// One bullet hit, as it travels in a HIT entry: who shot, and who was shot.
/// </summary>
public class Hit {
    public static int ONE_HIT_VALUE = 10;
    public static int ONE_HIT_DAMAGE = 25;
    public int playerIdShooting = -1;
    public int playerIdShot = -1;

    public Hit(int playerIdShooting, int playerIdShot) {
        this.playerIdShooting = playerIdShooting;
        this.playerIdShot = playerIdShot;
    }
}
