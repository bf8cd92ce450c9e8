/*
 * Declares async saving and reading of one selected item of type T on the device.
 */
using System.Threading.Tasks;

namespace PelteMex.Services
{
    public interface IComputersStore<T>
    {
        Task SaveSelectedComputerOnDevice(T computer);


        Task<T> GetSelectedComputerOnDevice();
    }
}
