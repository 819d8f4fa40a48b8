/*
 * Persistence contract OperationManager uses to create, save and load operations together with
 * their actions.
 */
using NortaVio.DSS.Operations.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NortaVio.DSS.Operations
{
    public interface IOperationStore
    {
        Task<string> CreateAsync(Operation operation);

        Task UpdateAsync(Operation operation);

        /// <summary>
        /// FindAsync treats a null result as not found.
        /// </summary>
        Task<Operation> FindByIdAsync(string id);

        Task<IList<Operation>> FindByUserIdAsync(string userId);
    }
}
