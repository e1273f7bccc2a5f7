/// <summary>
/// An object that ObjectPool keeps: told when it goes into and comes out of the pool, and
/// destroyed when the pool is cleared.
/// </summary>
public interface IPoolable
{
    void OnAddedToPool();
    void OnRemovedFromPool();
    void DestroyObject();
}
