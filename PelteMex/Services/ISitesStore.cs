/*
 * Declares an async store of T items looked up by string id, with load, add, update, delete,
 * single and list reads, and saving to the device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Services
{
    public interface ISitesStore<T>
    {
        Task<bool> LoadSitesStore();
        Task<bool> AddSiteAsync(T item);

        Task<bool> UpdateSiteAsync(T item);

        Task<bool> DeleteSiteAsync(string id);


        Task<T> GetSiteAsync(string id);


        Task<IEnumerable<T>> GetSitesAsync(bool forceRefresh = false);


        Task SaveSitesOnDevice();

        
    }
}
