/// <summary>
/// An object handed out by a ReusePool: retained while in use, recycled once its retain count is
/// back to zero.
/// </summary>
public interface IReusable
{
	void Retain();
	void Unretain();
	int GetRetainCount();
	void PrepareForRecycle();
}

public interface IReusePool
{
}

/// <summary>
/// Makes a new pooled object when the pool runs out.
/// </summary>
public delegate T InitReusableDelegate<T>();
