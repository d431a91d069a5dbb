/*
 * Maps reference objects to pooled entities, keeping at most maxEntitiesInCircularPool pairs in
 * most-recently-used order. A hit moves its node to the front and reactivates the same entity. A
 * miss creates a new entity from the underlying EntityPool and, when full, reuses the last node
 * for the new pair. A null reference skips tracking, and Create, Destroy and Clear pass straight
 * to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class CircularExtensibleEntityPool<T> : IEntityPool<T> where T : Component
{
    protected LinkedList<Pair<object, T>> circularPool;
    protected EntityPool<T> pool;
    protected int maxEntitiesInCircularPool = 10;

    public CircularExtensibleEntityPool(GameObject prefab_, int maxEntitiesInCircularPool_, int initialEntities = 3)
    {
        this.maxEntitiesInCircularPool = maxEntitiesInCircularPool_;
        this.circularPool = new LinkedList<Pair<object, T>>();
        this.pool = EntityPool<T>.GetPoolForGameObject(prefab_, initialEntities);
    }

    ~CircularExtensibleEntityPool()
    {
        Clear();
    }

    public T GetOrCreateEntity(object reference)
    {
        if (reference == null)
        {
            return pool.Create();
        }

        T item = null;

        LinkedListNode<Pair<object, T>> node = GetNodeFor(reference);
        if (node == null)
        {
            item = pool.Create();

            // The least recently used node is recycled; its previous entity stops being tracked
            // here.
            if (circularPool.Count >= maxEntitiesInCircularPool)
            {
                node = circularPool.Last;
                node.Value.First = reference;
                node.Value.Second = item;
                // The node must leave the list first, since AddFirst rejects a node still in a
                // list.
                circularPool.RemoveLast();
                circularPool.AddFirst(node);
            }
            else
            {
                node = circularPool.AddFirst(new Pair<object, T>(reference, item));
            }
            item.gameObject.SetActive(true);
            return item;
        }
        else
        {
            circularPool.Remove(node);
            circularPool.AddFirst(node);
            
            item = node.Value.Second;
            item.gameObject.SetActive(true);
            return node.Value.Second;
        }
    }

    protected LinkedListNode<Pair<object, T>> GetNodeFor(object reference)
    {
        LinkedListNode<Pair<object, T>> listItr = circularPool.First;
        do
        {
            if (listItr == null)
            {
                return null;
            }

            // Both sides are object, so this compares references, not values.
            if (listItr.Value.First == reference)
            {
                return listItr;
            }

            listItr = listItr.Next;
        }
        while (listItr != null);
        return null;
    }

    public T Create()
    {
        return pool.Create();
    }

    public void Destroy(T instance)
    {
        pool.Destroy(instance);
    }

    public void Clear()
    {
        circularPool.Clear();
        pool.Clear();
    }
}
