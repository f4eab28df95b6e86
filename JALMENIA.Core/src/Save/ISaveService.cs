/*
 * Async key-value storage for class-typed values: load, save, existence check and delete, each
 * taking an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace JALMENIA.Core.Save {
    public interface ISaveService {
        Task<T> LoadAsync<T>(string key, CancellationToken ct = default) where T : class;
        Task SaveAsync<T>(string key, T value, CancellationToken ct = default) where T : class;
        Task<bool> ExistsAsync(string key, CancellationToken ct = default);
        Task DeleteAsync(string key, CancellationToken ct = default);
    }
}
