/*
 * Checks two shared helpers. Enrollment settings saved into a CertificateAuthority entity must
 * load back through a new EnrollConfigurationManager, and settings that don't parse must be
 * reported instead of loaded. DSSTransactionManager must run its pushed undo steps in reverse
 * order when disposed, unless rollback was switched off first.
 */
using System.Collections.Generic;
using NortaVio.DSS.Common.Enrollment.Entities;
using NortaVio.DSS.Common.Enrollment.Enums;
using NortaVio.DSS.Common.Enrollment.Managers;
using NortaVio.DSS.Common.Utils;
using Xunit;

namespace Security.Tests.Common
{
    public class ConfigurationAndTransactionTests
    {
        [Fact]
        public void ConfigurationSavedToTheEntityLoadsBack()
        {
            // Both managers are given this same entity instance, so the second manager reads what
            // the first one saved into it.
            var ca = new CertificateAuthority();
            var first = new EnrollConfigurationManager(ca, true);
            Assert.True(first.LoadConfiguration());
            first.Settings = new Dictionary<EnrollParam, string> { { EnrollParam.Url, "http://ca/" }, { EnrollParam.Order, "3" } };
            Assert.True(first.SaveConfiguration());

            var second = new EnrollConfigurationManager(ca, true);
            Assert.True(second.LoadConfiguration());
            Assert.Equal("http://ca/", second.Settings[EnrollParam.Url]);
            Assert.Equal("3", second.Settings[EnrollParam.Order]);

            // When the stored settings are markup that isn't a configuration, LoadConfiguration
            // returns false and fills AggregatedErrorMessage, with no exception escaping.
            ca.Settings = "<not-a-configuration/>";
            var broken = new EnrollConfigurationManager(ca, true);
            Assert.False(broken.LoadConfiguration());
            Assert.NotEmpty(broken.AggregatedErrorMessage);
        }

        [Fact]
        public void RollbackRunsStepsInReverseUnlessCommitted()
        {
            var done = new List<string>();
            // Disposing at the end of the using block runs the rollback. Steps pushed as "first"
            // then "second" come back as "second", "first". The second push also shows that values
            // given after the delegate reach it as args[0].
            using (var transaction = new DSSTransactionManager())
            {
                transaction.Push(() => done.Add("first"));
                transaction.Push(args => done.Add((string)args[0]), "second");
            }
            Assert.Equal(new[] { "second", "first" }, done);

            done.Clear();
            using (var transaction = new DSSTransactionManager())
            {
                transaction.Push(() => done.Add("first"));
                // With EnableRollback false before dispose, no pushed step runs, so the work stays
                // as done.
                transaction.EnableRollback = false;
            }
            Assert.Empty(done);
        }
    }
}
