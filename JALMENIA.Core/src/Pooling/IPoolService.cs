namespace JALMENIA.Core.Pooling {
    public interface IPoolable {
        /// <summary>
        /// Pooled objects are reused, so OnSpawned must reset any state left from the last use.
        /// </summary>
        void OnSpawned();
        void OnDespawned();
    }

    /// <summary>
    /// Pool host for high-churn projectiles and gameplay presentation objects.
    /// A pool is segregated by stable ID; callers use Spawn/Despawn pairs.
    /// </summary>
    public interface IPoolService {
        void Prewarm(string poolId, int count);
        /// <summary>
        /// Spawn and Despawn must use the same poolId and type, since pools are keyed by the string
        /// id.
        /// </summary>
        T Spawn<T>(string poolId) where T : class, IPoolable;
        void Despawn<T>(string poolId, T instance) where T : class, IPoolable;
        void Clear(string poolId);
        int CountActive(string poolId);
    }
}
