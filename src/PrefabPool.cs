/*
 * Pools GameObjects built from one prefab on top of ObjectPool. Each instance is wrapped so that
 * its active state serves as the pool's Alive flag. GetNext takes a wrapper from the base pool,
 * reactivates it and sends OnEnable to its scripts, then returns the GameObject. Setting that
 * object inactive again marks it as not alive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PrefabPoolWrapper : IPoolable
{
    private GameObject go;
    
    public PrefabPoolWrapper() { }

    public PrefabPoolWrapper(GameObject spawned)
    {
        // New instances start inactive, so they count as not alive and free for use.
        spawned.SetActive(false);
        go = spawned;
    }

    public GameObject gameObject { get { return go; } }
    #region IPoolable interface
    public bool Alive
    {
        get { return go.activeSelf; }
        set { go.SetActive(value); }
    }

    public void Reset()
    {
        go.SetActive(true);
        go.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
    }
    #endregion
}

public class PrefabPool : ObjectPool<PrefabPoolWrapper>
{
    private GameObject prefab;

    public PrefabPool() { }

    public PrefabPool(GameObject prefab, int amount, bool flexible)
    {
        this.flexible = flexible;
        this.prefab = prefab;
        objects = new List<PrefabPoolWrapper>();
        GeneratePool(amount);
    }

    public GameObject GetNext()
    {
        PrefabPoolWrapper pm = GetObject();
        pm.Reset();
        return pm.gameObject;
    }

    #region ObjectPool implementation

    protected override PrefabPoolWrapper CreateObject()
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        PrefabPoolWrapper ppw = new PrefabPoolWrapper(go);
        objects.Add(ppw);
        return ppw;
    }
    #endregion
}
