using System.Collections.Generic;

/// <summary>
/// Hands out free objects (Alive false). When none is free, a flexible pool creates one more and a
/// fixed one hands out again the object handed out longest ago.
/// </summary>
public abstract class ObjectPool<T> where T : IPoolable
{
    protected bool flexible;
    protected List<T> objects;
    private List<T> handedOut = new List<T>();

    /// <summary>
    /// CreateObject registers each new object in objects itself.
    /// </summary>
    public void GeneratePool(int amount)
    {
        for (int i = 0; i < amount; i++)
            CreateObject();
    }

    public T GetObject()
    {
        T obj = objects.Find(o => !o.Alive);
        if (obj == null)
            obj = flexible ? CreateObject() : handedOut[0];
        handedOut.Remove(obj);
        handedOut.Add(obj);
        return obj;
    }

    protected abstract T CreateObject();
}
