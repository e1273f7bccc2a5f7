/*
 * Provides a lock-guarded, stack-based pool of IPoolable items that calls each item's hook as it
 * is added, removed or cleared. DefaultPoolable wraps any value with hooks that do nothing. The
 * file also holds an in-place array shuffle.
 */
using System;
using System.Collections.Generic;

public class DefaultPoolable<T>:IPoolable{
    public T data;

    public void OnAddedToPool() {
    }

    public void OnRemovedFromPool() {
    }

    public void DestroyObject() {
    }
}


public class ObjectPool<T> where T : IPoolable {

    Stack<T> stack;

    object locker;

    public int Count {
        get {
            lock (locker) {
                return stack.Count;
            }
        }
    }

    public ObjectPool() {
        stack = new Stack<T>();
        locker = new object();

    }

    public void Push(T obj) {
        lock (locker) {
            if (obj == null) {
                throw new ArgumentNullException("ObjectPool: " + typeof(object) + " obj must be not null");
            }

            stack.Push(obj);
            obj.OnAddedToPool();
        }
    }

    public T Pop() {
        lock (locker) {
            if (stack.Count == 0) {
                // An empty pool returns default(T), which is null for reference types, rather than
                // throwing.
                return default(T);
            }

            T obj = stack.Pop();
            obj.OnRemovedFromPool();

            return obj;
        }
    }

    public void Clear() {
        lock (locker) {
            // Calls DestroyObject on every pooled item before the stack is emptied.
            foreach (var item in stack) {
                item.DestroyObject();
            }

            stack.Clear();
        }
    }

}
/// <summary>
/// Following Fisher and Yates' Modern Method
/// </summary>
public static class RandomExtensions {
    /// <summary>
    /// Walks n down from the array's end. Next(n--) picks k in [0, n-1] using the old n, then swaps
    /// it into the new last unshuffled index. For length 3, slot 2 swaps with one of slots 0..2,
    /// then slot 1 with slot 0 or 1. Arrays of length 0 or 1 stay unchanged.
    /// </summary>
    public static void Shuffle<T>(this System.Random rng, T[] array) {
        int n = array.Length;
        while (n > 1) {
            int k = rng.Next(n--);
            T temp = array[n];
            array[n] = array[k];
            array[k] = temp;
        }
    }
}
