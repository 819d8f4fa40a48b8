/*
 * Creates, updates and reads operations through an IOperationStore, mapping DTO inputs to
 * Operation and OperationAction models and models back to OperationDto. Every timestamp comes from
 * options.UtcNow as Unix seconds, and deadlines come from the timeouts in the options.
 * CreateOperationAsync stores at least one action when no action list is given.
 * UpdateOperationAsync loads the stored operation, merges only the non-null input fields, stamps
 * state times and saves the whole object back. GetAsync looks up one operation by Id, optionally
 * checked against its owner, or all operations of a user.
 */
using NortaVio.DSS.Operations.Dto;
using NortaVio.DSS.Operations.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaVio.DSS.Operations
{
    public class OperationManager
    {
        private readonly OperationManagerOptions options;
        private readonly IOperationStore operationStore;

        public OperationManager(OperationManagerOptions options, IOperationStore operationStore)
        {
            this.options = options;
            this.operationStore = operationStore;
        }

        public async Task<CreateOperationOutput> CreateOperationAsync(CreateOperationInput input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // One reading of the clock is reused for CreatedAt, UpdatedAt and both deadlines, so
            // they agree exactly.
            var now = options.UtcNow().ToUnixTimeSeconds();
            // A zero timeout leaves the deadline at 0 rather than at now. Otherwise the deadline
            // is relative to now: now 1000 with CompletionTimeoutSec 300 gives CompleteBefore
            // 1300.
            var completeBefore = options.CompletionTimeoutSec != 0 ? now + options.CompletionTimeoutSec : options.CompletionTimeoutSec;
            var confirmBefore = options.ConfirmationTimeoutSec != 0 ? now + options.ConfirmationTimeoutSec : options.ConfirmationTimeoutSec;

            // A caller-supplied Id is used as is, with no uniqueness check here.
            var operation = new Operation
            {
                Id = input.Id ?? Guid.NewGuid().ToString(),
                Type = input.Type,
                Parameters = input.Parameters,
                State = input.State ?? Constants.OperationStates.Created,
                CreatedAt = now,
                UpdatedAt = now,
                CompleteBefore = completeBefore,
                ConfirmBefore = confirmBefore,
                Context = input.Context,
                UserId = input.UserId,
                AuthenticationType = input.AuthenticationType,
                Description = input.Description,
                ExternalId = input.ExternalId,
                Proof = input.Proof
            };

            operation.Actions = new List<OperationAction>();
            if (input.Actions != null)
            {
                // Each input action gets a fresh GUID and the parent's Id, and starts Pending with
                // status Considering.
                foreach (var action in input.Actions)
                {
                    operation.Actions.Add(new OperationAction()
                    {
                        Id = Guid.NewGuid().ToString(),
                        DocumentId = action.DocumentId,
                        OperationId = operation.Id,
                        OriginalDocumentId = action.OriginalDocumentId,
                        State = Constants.OperationActionStates.Pending,
                        Status = Constants.OperationActionStatuses.Considering
                    });
                }
            }
            else
            {
                // When Actions is null, one action without document identifiers is added, so such
                // an operation is stored with exactly one action.
                operation.Actions.Add(new OperationAction()
                {
                    Id = Guid.NewGuid().ToString(),
                    OperationId = operation.Id,
                    State = Constants.OperationActionStates.Pending,
                    Status = Constants.OperationActionStatuses.Considering
                });
            }

            // The identifier the store returns is not used; the output carries operation.Id as
            // built above.
            await operationStore.CreateAsync(operation);

            return new CreateOperationOutput
            {
                Id = operation.Id
            };
        }

        public async Task UpdateOperationAsync(UpdateOperationInput input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Same clock as at creation. UpdatedAt is stamped even when the input changes nothing
            // else.
            var now = options.UtcNow().ToUnixTimeSeconds();

            var operation = await operationStore.FindByIdAsync(input.Id);
            operation.UpdatedAt = now;

            // Only non-null fields overwrite stored values, so an empty string still replaces the
            // stored text.
            if (input.Context != null)
            {
                operation.Context = input.Context;
            }

            if (input.Proof != null)
            {
                operation.Proof = input.Proof;
            }

            if (input.AuthenticationType != null)
            {
                operation.AuthenticationType = input.AuthenticationType;
            }

            // Deadlines here are absolute Unix seconds, not offsets from now as at creation.
            if (input.ConfirmBefore != null)
            {
                operation.ConfirmBefore = input.ConfirmBefore.Value;
            }

            if (input.CompleteBefore != null)
            {
                operation.CompleteBefore = input.CompleteBefore.Value;
            }

            if (input.Description != null)
            {
                operation.Description = input.Description;
            }

            if (input.State != null)
            {
                // Any string is stored. Only the three states below also stamp a time; others,
                // such as Cancelled or Running, change State alone.
                operation.State = input.State;
                switch (operation.State)
                {
                    // Sending Confirmed again moves ConfirmedAt to the new time.
                    case Constants.OperationStates.Confirmed:
                        operation.ConfirmedAt = now;
                        break;
                    case Constants.OperationStates.Completed:
                        operation.CompletedAt = now;
                        // Completing without a prior confirmation also fills ConfirmedAt. Created
                        // and then Completed at 2000 gives both times as 2000, while a
                        // confirmation made earlier at 1500 is kept.
                        if (operation.ConfirmedAt == 0)
                        {
                            operation.ConfirmedAt = now;
                        }
                        break;
                    // Error stamps CompletedAt but leaves ConfirmedAt untouched.
                    case Constants.OperationStates.Error:
                        operation.CompletedAt = now;
                        break;
                }
            }

            if (input.Actions != null)
            {
                foreach (var action in input.Actions)
                {
                    // First throws InvalidOperationException when no stored action has this Id,
                    // which happens before anything is saved. Status is copied even when it is
                    // null.
                    var oa = operation.Actions.First(a => a.Id == action.Id);
                    oa.Status = action.Status;
                }
            }

            // The whole merged operation goes to the store in one call.
            await operationStore.UpdateAsync(operation);
        }

        public async Task<GetOperationOutput> GetAsync(GetOperationInput input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // The list starts empty, so a miss, or a call with neither Id nor UserId, returns an
            // empty list, not null.
            GetOperationOutput output = new GetOperationOutput
            {
                Operations = new List<OperationDto>()
            };

            // Id takes precedence over UserId. When both are set, UserId only restricts whose
            // operation may be returned, and the user-wide lookup is skipped.
            if (input.Id != null)
            {
                var operation = await FindAsync(input.Id, input.UserId);
                // A missing operation and one owned by another user give the same empty result.
                if (operation == null)
                    return output;

                output.Operations.Add(operation);
            }
            else if (input.UserId != null)
            {
                // Each operation is mapped field by field in the same way as in FindAsync, and a
                // null Actions list becomes an empty one.
                var userOperations = await operationStore.FindByUserIdAsync(input.UserId);
                foreach (var operation in userOperations)
                {
                    output.Operations.Add(new OperationDto
                    {
                        Id = operation.Id,
                        CompleteBefore = operation.CompleteBefore,
                        CompletedAt = operation.CompletedAt,
                        ConfirmBefore = operation.ConfirmBefore,
                        ConfirmedAt = operation.ConfirmedAt,
                        Context = operation.Context,
                        CreatedAt = operation.CreatedAt,
                        Description = operation.Description,
                        Parameters = operation.Parameters,
                        Proof = operation.Proof,
                        State = operation.State,
                        Type = operation.Type,
                        UpdatedAt = operation.UpdatedAt,
                        UserId = operation.UserId,
                        AuthenticationType = operation.AuthenticationType,
                        ExternalId = operation.ExternalId,
                        Actions = operation.Actions?.Select(o => new OperationActionDto()
                        {
                            Id = o.Id,
                            DocumentId = o.DocumentId,
                            Error = o.Error,
                            ErrorDescription = o.ErrorDescription,
                            OriginalDocumentId = o.OriginalDocumentId,
                            ResultValue = o.ResultValue,
                            State = o.State,
                            Status = o.Status
                        }).ToList() ?? new List<OperationActionDto>()
                    });
                }
            }
            else if (input.Type != null)
            {
                throw new NotImplementedException();
            }

            return output;
        }

        /// <summary>
        /// Returns null for a missing operation or for one whose UserId differs from a non-null
        /// userId. A null userId skips the owner check.
        /// </summary>
        private async Task<OperationDto> FindAsync(string id, string userId = null)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            var operation = await operationStore.FindByIdAsync(id);
            // Ordinal, case-sensitive comparison: userId "U1" against a stored "u1" counts as
            // another owner.
            if (operation == null || (userId != null && operation.UserId != userId))
            {
                return null;
            }

            return new OperationDto
            {
                Id = operation.Id,
                CompleteBefore = operation.CompleteBefore,
                CompletedAt = operation.CompletedAt,
                ConfirmBefore = operation.ConfirmBefore,
                ConfirmedAt = operation.ConfirmedAt,
                Context = operation.Context,
                CreatedAt = operation.CreatedAt,
                Description = operation.Description,
                Parameters = operation.Parameters,
                Proof = operation.Proof,
                State = operation.State,
                Type = operation.Type,
                UpdatedAt = operation.UpdatedAt,
                UserId = operation.UserId,
                AuthenticationType = operation.AuthenticationType,
                ExternalId = operation.ExternalId,
                Actions = operation.Actions?.Select(o => new OperationActionDto()
                {
                    Id = o.Id,
                    DocumentId = o.DocumentId,
                    Error = o.Error,
                    ErrorDescription = o.ErrorDescription,
                    OriginalDocumentId = o.OriginalDocumentId,
                    ResultValue = o.ResultValue,
                    State = o.State,
                    Status = o.Status
                }).ToList() ?? new List<OperationActionDto>()
            };
        }
    }
}
