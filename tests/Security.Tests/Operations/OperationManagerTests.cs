/*
 * Exercises an operation manager that saves operations through an in-memory store and takes
 * timestamps from a clock the tests control. It also checks, in a separate test, that removing an
 * instance whose database is shared with another service succeeds. xUnit builds a new class
 * instance for each test, so every test starts with an empty store and a clock at Unix second
 * 1000. Tests move the clock forward between calls to check which timestamps the manager records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NortaVio.DSS.Common.Utils;
using NortaVio.DSS.Operations;
using NortaVio.DSS.Operations.Configuration;
using NortaVio.DSS.Operations.Dto;
using NortaVio.DSS.Operations.Models;
using Xunit;
using States = NortaVio.DSS.Operations.Constants.OperationStates;

namespace Security.Tests.Operations
{
    public class OperationManagerTests
    {
        /// <summary>
        /// Entries are keyed by operation id. Create and update both overwrite whatever is stored
        /// under that id, and lookup of an unknown id yields null.
        /// </summary>
        private class MemoryStore : IOperationStore
        {
            public readonly Dictionary<string, Operation> Items = new Dictionary<string, Operation>();
            public Task<string> CreateAsync(Operation operation) { Items[operation.Id] = operation; return Task.FromResult(operation.Id); }
            public Task UpdateAsync(Operation operation) { Items[operation.Id] = operation; return Task.CompletedTask; }
            public Task<Operation> FindByIdAsync(string id) => Task.FromResult(Items.TryGetValue(id, out var o) ? o : null);
            public Task<IList<Operation>> FindByUserIdAsync(string userId) => Task.FromResult<IList<Operation>>(Items.Values.Where(o => o.UserId == userId).ToList());
        }

        /// <summary>
        /// An instance whose database is shared with another service; unregistering pushes its undo.
        /// </summary>
        private class SharedDatabaseInstance : OperationsInstanceManagerBase
        {
            public bool Registered = true;
            public SharedDatabaseInstance() : base("dss", "SignServer", null) { }
            protected override MsiManager.ProductType ProductType => MsiManager.ProductType.MyDssApiGateway;
            protected override void ValidateConnection() { }
            protected override void CreateDb(DSSTransactionManager transMgr) { }
            protected override void UpdateDb() { }
            protected override void DropDb() => throw new InvalidOperationException("the database is shared");
            protected override bool DatabaseExists() => true;
            protected override bool IsServiceRegistered() => Registered;
            protected override void RegisterService(DSSTransactionManager transMgr) => Registered = true;
            /// <summary>
            /// Clears the flag and pushes an undo that would set it back to true. If Registered is
            /// still false after removal, that undo was not run.
            /// </summary>
            protected override void UnregisterService(DSSTransactionManager transMgr) { Registered = false; transMgr.Push(() => Registered = true); }
            /// <summary>
            /// Returning false tells the base class that another service still uses the database.
            /// </summary>
            protected override bool IsLastServiceConnected() => false;
        }

        [Fact]
        public void RemovingAnInstanceUnregistersItAndKeepsASharedDatabase()
        {
            var instance = new SharedDatabaseInstance { DropDB = true };

            // The test expects this call to return normally even though DropDB was requested and
            // DropDb throws.
            instance.RemoveInstance();

            Assert.False(instance.Registered);
            // After removal the instance must be unregistered and must hold exactly one warning.
            Assert.Single(instance.Warnings);
        }

        private readonly MemoryStore store = new MemoryStore();
        /// <summary>
        /// A mutable field rather than a constant. The clock lambda in the constructor reads it on
        /// every call, so later changes are seen by the manager.
        /// </summary>
        private DateTimeOffset now = DateTimeOffset.FromUnixTimeSeconds(1000);
        private readonly OperationManager manager;

        public OperationManagerTests()
        {
            // With the clock at 1000 and a 300-second timeout, a new operation gets ConfirmBefore
            // = 1300, as the create test asserts.
            manager = new OperationManager(new OperationManagerOptions { ConfirmationTimeoutSec = 300, UtcNow = () => now }, store);
        }

        [Fact]
        public async Task CreateSetsDeadlinesAndPendingActions()
        {
            var withDocs = await manager.CreateOperationAsync(new CreateOperationInput
            {
                UserId = "alice",
                Actions = new List<CreateOperationActionInput> { new CreateOperationActionInput { DocumentId = "d1" }, new CreateOperationActionInput { DocumentId = "d2" } }
            });
            // An explicit Id is kept as given. An operation created without actions still ends up
            // with one action whose DocumentId is null.
            var bare = await manager.CreateOperationAsync(new CreateOperationInput { Id = "op", UserId = "alice" });

            var stored = store.Items[withDocs.Id];
            Assert.Equal(States.Created, stored.State);
            Assert.Equal(1300, stored.ConfirmBefore);
            // No completion deadline is set at creation.
            Assert.Equal(0, stored.CompleteBefore);
            Assert.Equal(new[] { "d1", "d2" }, stored.Actions.Select(a => a.DocumentId));
            Assert.All(stored.Actions, a => Assert.Equal(withDocs.Id, a.OperationId));
            Assert.Equal("op", bare.Id);
            Assert.Null(Assert.Single(store.Items["op"].Actions).DocumentId);
        }

        [Fact]
        public async Task UpdateChangesOnlyGivenFieldsAndStampsStates()
        {
            var id = (await manager.CreateOperationAsync(new CreateOperationInput { UserId = "alice", Description = "pay", Actions = new List<CreateOperationActionInput> { new CreateOperationActionInput { DocumentId = "d" } } })).Id;
            var actionId = store.Items[id].Actions.Single().Id;

            // Confirming at 1010 and completing at 1020 shows that each state change stamps its
            // own time field.
            now = now.AddSeconds(10);
            await manager.UpdateOperationAsync(new UpdateOperationInput
            {
                Id = id,
                State = States.Confirmed,
                Actions = new List<UpdateOperationActionInput> { new UpdateOperationActionInput { Id = actionId, Status = "Approved" } }
            });
            now = now.AddSeconds(10);
            // This update carries only a state. The Description and action status set earlier must
            // survive it.
            await manager.UpdateOperationAsync(new UpdateOperationInput { Id = id, State = States.Completed });

            var op = store.Items[id];
            Assert.Equal("pay", op.Description);
            Assert.Equal(1010, op.ConfirmedAt);
            Assert.Equal(1020, op.CompletedAt);
            Assert.Equal("Approved", op.Actions.Single().Status);
            // An action id that does not belong to the operation makes the update throw instead of
            // being ignored.
            await Assert.ThrowsAsync<InvalidOperationException>(() => manager.UpdateOperationAsync(new UpdateOperationInput
            {
                Id = id,
                Actions = new List<UpdateOperationActionInput> { new UpdateOperationActionInput { Id = "unknown" } }
            }));
        }

        [Fact]
        public async Task GetFindsByIdOrUserAndHidesOtherUsersOperations()
        {
            var id = (await manager.CreateOperationAsync(new CreateOperationInput { UserId = "alice" })).Id;
            await manager.CreateOperationAsync(new CreateOperationInput { UserId = "bob" });

            Assert.Equal(id, Assert.Single((await manager.GetAsync(new GetOperationInput { Id = id, UserId = "alice" })).Operations).Id);
            // A matching id owned by another user yields an empty result, not an error.
            Assert.Empty((await manager.GetAsync(new GetOperationInput { Id = id, UserId = "bob" })).Operations);
            Assert.Equal(id, Assert.Single((await manager.GetAsync(new GetOperationInput { UserId = "alice" })).Operations).Id);
            // With neither an id nor a user given, nothing is returned.
            Assert.Empty((await manager.GetAsync(new GetOperationInput())).Operations);
            // Filtering by type is rejected with NotImplementedException.
            await Assert.ThrowsAsync<NotImplementedException>(() => manager.GetAsync(new GetOperationInput { Type = "sign" }));
        }
    }
}
