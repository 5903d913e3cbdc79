/*
 * Generic async store contract to add, update, delete and fetch items by string id, or to list
 * them all.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Civic.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
