/// <summary>
/// A timer driven by the frame time: each incEverySec that passes raises index by one and the value
/// by incAmount. With timeDurMax above zero it stops once that much time has run.
/// </summary>
public class SprenIncrement {
    public float incEverySec = 1.0f;
    public float incAmount = 1.0f;
    public float timeDurMax = 0.0f;
    public bool started = false;
    public int index = 0;
    private float val = 0.0f;
    private float timeStart = 0.0f;
    private float time = 0.0f;

    public SprenIncrement() {
    }

    public SprenIncrement(float incEverySec, float incAmount) {
        this.incEverySec = incEverySec;
        this.incAmount = incAmount;
    }

    public void StartTime(float t) {
        this.timeStart = t;
        this.time = t;
        this.val = 0.0f;
        this.index = 0;
        this.started = true;
    }

    public void UpdateTime(float deltaTime) {
        if (this.started == false) {
            return;
        }
        this.time += deltaTime;
        while ((this.index + 1) * this.incEverySec <= this.time - this.timeStart) {
            this.index++;
            this.val += this.incAmount;
        }
        if (this.timeDurMax > 0.0f && this.time - this.timeStart >= this.timeDurMax) {
            this.Stop();
        }
    }

    public float GetVal() {
        return this.val;
    }

    public void Stop() {
        this.started = false;
    }
}
