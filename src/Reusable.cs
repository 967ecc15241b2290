/// <summary>
/// Pooled-object base whose retain count Retain and Unretain adjust; subclasses implement
/// PrepareForRecycle.
/// </summary>
public abstract class Reusable : IReusable
{
    protected Reusable() {}

    protected int _retainCount;

    public void Unretain() { _retainCount--; }
    public void Retain() { _retainCount++; }

    public int GetRetainCount()
    {
        return _retainCount;
    }

    public abstract void PrepareForRecycle();
}
