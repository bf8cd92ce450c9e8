/*
 * Saves the selected computer through DataController under the file name computer.conf and reads
 * it back from the same name. The read is synchronous and is wrapped in an already completed task.
 */
using System.Threading.Tasks;
using PelteMex.Classes;
using PelteMex.Models;

namespace PelteMex.Services
{
    public class ComputersStore : IComputersStore<Computer>
    {
        public async Task SaveSelectedComputerOnDevice(Computer computer)
        {
            await DataController.SaveOnDevice("computer.conf", computer);
        }

        public async Task<Computer> GetSelectedComputerOnDevice()
        {
            return await Task.FromResult((Computer)DataController.GetSelectedComputerFromDevice("computer.conf"));
        }
    }
}
