/*
 * Contract for loading all items of T asynchronously, with an optional forced refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dravetec.Services
{
    public interface IDataStore<T>
    {
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
