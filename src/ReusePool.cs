/*
 * Pools objects of type T that count retains. Acquiring pops an idle instance or creates one,
 * records it as used, and the Get methods retain it once. Temporary instances are also listed, so
 * the first acquisition in a later frame unretains them all, and every acquisition then recycles
 * up to three used instances whose count is zero by calling PrepareForRecycle and pushing them
 * back on the unused stack. Retained instances stay used until their owner unretains them to zero
 * or ForceRecycle is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RetainCount {
    public int count;
    public IReusePool pool;

}

public class ReusePool<T> : IReusePool where T : class, IReusable, new()
{
    Stack<T> _unusedPool;
    List<T> _usedList;
    List<T> _temporaryRetains;
    /// <summary>
    /// Frame in which the temporary retains were last released.
    /// </summary>
    int _temporaryRetainFrame;

    /// <summary>
    /// Counts every instance ever created, including ones made after the start, so ToString derives
    /// used as _poolSize minus the unused count.
    /// </summary>
    int _poolSize;
    int _maxPoolSize;

    InitReusableDelegate<T> _initReusableDelegate;

    UnityEngine.Object _popLock = new UnityEngine.Object();

    public ReusePool( int startPoolSize, int maxPoolSize, InitReusableDelegate<T> initReusableDelegate = null )
    {
        _maxPoolSize = maxPoolSize;
        _initReusableDelegate = initReusableDelegate;

        _unusedPool = new Stack<T>( startPoolSize );
        _temporaryRetains = new List<T>( startPoolSize );
        _usedList = new List<T>( startPoolSize );

        for ( int i = 0; i < startPoolSize; ++i )
        {
            _unusedPool.Push( CreateNew() );
        }
    }

    public void ForceRecycle( T reusable )
    {
        Recycle( reusable );
    }

    public T GetTemporaryReusable()
    {
        T reusable = AcquireReusable();
        reusable.Retain();
        _temporaryRetains.Add( reusable );
        return reusable;
    }

    public T GetRetainedReusable()
    {
        T reusable = AcquireReusable();
        reusable.Retain();
        return reusable;
    }

    public int GetActiveCount()
    {
        return _usedList.Count;
    }

    public List<T> GetUsedList()
    {
        return _usedList;
    }

    T CreateNew()
    {
        _poolSize++;

        if ( _initReusableDelegate != null )
        {
            return _initReusableDelegate();
        }
        return new T();
    }

    void Recycle( T reusable )
    {
        reusable.PrepareForRecycle();
        _usedList.Remove( reusable );
        _unusedPool.Push( reusable );
    }
    
    void UnretainFrameRetained()
    {
        // For example, three temporary objects acquired in frame 10 each drop one retain at the
        // first acquisition in frame 11, and the list is then emptied.
        if ( _temporaryRetainFrame != Time.frameCount )
        {
            for ( int i = 0, n = _temporaryRetains.Count; i < n; ++i )
            {
                _temporaryRetains[ i ].Unretain();
            }
            _temporaryRetains.Clear();
            _temporaryRetainFrame = Time.frameCount;
        }
    }
    
    public void AttemptRecycle( int count )
    {
        for ( int i = 0; i < _usedList.Count; ++i )
        {
            T reusable = _usedList[ i ];

            if ( reusable.GetRetainCount() == 0 )
            {
                Recycle( reusable );
                // count caps recycles per call; a count of 0 or less never reaches zero here, so
                // no cap applies.
                if ( --count == 0 )
                {
                    break;
                }
            }
        }
    }

    T AcquireReusable()
    {
        T reusable = null;
        
        lock ( _popLock )
        {
            // Releasing last frame's temporary retains first lets those instances be recycled and
            // reused by this same call.
            UnretainFrameRetained();
            AttemptRecycle( 3 );
            
            if ( _unusedPool.Count > 0 )
            {
                reusable = _unusedPool.Pop();
            }
            else
            {
                reusable = CreateNew();
            }
            _usedList.Add( reusable );
        }
        return reusable;
    }

    public override string ToString()
    {
        int used = _poolSize - _unusedPool.Count;
        return "max: " + _maxPoolSize + " currentSize " + _poolSize + " unused: " + _unusedPool.Count + " used: " + used;
    }
}
