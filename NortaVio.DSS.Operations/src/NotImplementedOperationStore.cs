/*
 * Store used when no operations database is connected. Every member throws NotImplementedException
 * with a message saying there is no connection. The throw happens synchronously, before any Task
 * exists, so an awaiting OperationManager call fails at the store call, before anything is saved.
 */
using NortaVio.DSS.Operations.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NortaVio.DSS.Operations
{
    public class NotImplementedOperationStore : IOperationStore
    {
        public Task<string> CreateAsync(Operation operation)
        {
            throw new NotImplementedException("Нет подключения к БД Хранилища Операций");
        }

        public Task<Operation> FindByIdAsync(string id)
        {
            throw new NotImplementedException("Нет подключения к БД Хранилища Операций");
        }

        public Task<IList<Operation>> FindByUserIdAsync(string userId)
        {
            throw new NotImplementedException("Нет подключения к БД Хранилища Операций");
        }

        public Task UpdateAsync(Operation operation)
        {
            throw new NotImplementedException("Нет подключения к БД Хранилища Операций");
        }
    }
}
