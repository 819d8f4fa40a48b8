/*
 * Exercises EnrollManager over an in-memory authority store and the TestEnroll module:
 * registering, enabling and removing CAs, initializing modules, looking them up, and background
 * monitoring. xUnit builds a new instance for each test, so every test starts with a fresh store
 * and manager. The static UnreachableUrl on TestEnroll is the only state shared between tests.
 * Registration, removal and initialization are accepted only before InitializeEnrolls. Lookups
 * throw InvalidOperationException before that call and InvalidDataException afterwards for any CA
 * that isn't served.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NortaVio.DSS.Common.Enrollment.Entities;
using NortaVio.DSS.Common.Enrollment.Enums;
using NortaVio.DSS.Common.Enrollment.Interfaces;
using NortaVio.DSS.Common.Enrollment.Managers;
using Xunit;

namespace Security.Tests.Enrollment
{
    public class EnrollManagerTests
    {
        /// <summary>
        /// The store is kept as a field so tests can inspect or edit the stored CAs and types
        /// directly, behind the manager's back.
        /// </summary>
        private readonly TestAuthorityStore store = new TestAuthorityStore();
        private readonly EnrollManager manager;

        public EnrollManagerTests()
        {
            var logs = new TestEnrollLogs();
            // One log object serves as both the trace log and the event log.
            manager = new EnrollManager(store, logs, logs);
        }

        /// <summary>
        /// Registers a CA of the first enrollment type with the given setting pairs and returns the
        /// id the store assigned. With no pairs the settings are empty. A repeated key would make
        /// ToDictionary throw.
        /// </summary>
        private int Register(params (EnrollParam, string)[] settings)
        {
            return manager.RegisterEnroll(settings.ToDictionary(s => s.Item1, s => s.Item2), manager.EnrollTypes[0]).Id;
        }

        [Fact]
        public void RegisteredCasServeModulesAndPoliciesInOrderOnceInitialized()
        {
            // The three CAs cover a high Order, no Order and a low Order. The one with Order 2 is
            // also explicitly enabled, which runs its module test before initialization.
            int five = Register((EnrollParam.Order, "5"));
            int none = Register();
            int two = Register((EnrollParam.Order, "2"));
            manager.SetEnrollState(two, true);

            Assert.True(manager.InitializeEnrolls());

            Assert.Equal(none, manager.GetEnrollmentObject(none).Description.Id);
            // With an empty filter the policy list is five, two, none: Order 5 comes before Order
            // 2, and the CA without an Order comes last.
            Assert.Equal(new[] { five, two, none }, manager.GetPolicy(new Dictionary<EnrollParam, string>()).Select(p => p.ID));
        }

        [Fact]
        public void IndexerFindsTheDescriptionById()
        {
            int first = Register();
            int second = Register();
            // After the first CA is removed, the second sits at position 0. The indexer must still
            // find it by its id, not by its position.
            manager.RemoveEnroll(first);

            Assert.Equal(second, manager[second].Id);
        }

        [Fact]
        public void LookupsReportMissingUninitializedAndOutOfOrderModules()
        {
            // Url "fail" makes TestEnroll.Initialize throw, so this CA never loads.
            int broken = Register((EnrollParam.Url, "fail"));
            Assert.Throws<InvalidOperationException>(() => manager.GetEnrollmentObject(broken));

            manager.InitializeEnrolls();

            // After initialization, both a CA that failed to load and an id that was never
            // registered throw InvalidDataException. The message names the id, and the broken CA
            // also drops out of GetPolicy.
            var outOfOrder = Assert.Throws<InvalidDataException>(() => manager.GetEnrollmentObject(broken));
            Assert.Contains(broken.ToString(), outOfOrder.Message);
            Assert.Throws<InvalidDataException>(() => manager.GetEnrollmentObject(broken + 1));
            Assert.Empty(manager.GetPolicy(new Dictionary<EnrollParam, string>()));
        }

        [Fact]
        public void InitializationSurvivesModulesThatFailToLoad()
        {
            // Adds a type whose name resolves to no loadable class. Registering a CA under it
            // still succeeds; the failure only appears at initialization.
            store.Types.Add(new CAType { ID = 2, Name = "No.Such.Enroll,NoSuchAssembly" });
            var logs = new TestEnrollLogs();
            var withMissingType = new EnrollManager(store, logs, logs);
            int missing = withMissingType.RegisterEnroll(new Dictionary<EnrollParam, string>(), withMissingType.EnrollTypes[1]).Id;
            // This CA is disabled and set to Online validation, but its Url "fail" makes
            // initialization throw. So it isn't served even for online status.
            int statusOnly = withMissingType.RegisterEnroll(new Dictionary<EnrollParam, string> { { EnrollParam.Url, "fail" }, { EnrollParam.ValidationMode, "Online" } }, withMissingType.EnrollTypes[0]).Id;
            withMissingType.SetEnrollState(statusOnly, false);
            int working = withMissingType.RegisterEnroll(new Dictionary<EnrollParam, string>(), withMissingType.EnrollTypes[0]).Id;

            // InitializeEnrolls still returns true with one CA of an unloadable type and one whose
            // module throws. Only the working CA reaches the policy list.
            Assert.True(withMissingType.InitializeEnrolls());

            Assert.Throws<InvalidDataException>(() => withMissingType.GetEnrollmentObject(missing));
            Assert.Throws<InvalidDataException>(() => withMissingType.GetEnrollmentObjectForOnlineStatus(statusOnly));
            Assert.Equal(new[] { working }, withMissingType.GetPolicy(new Dictionary<EnrollParam, string>()).Select(p => p.ID));
        }

        [Fact]
        public void MonitorRestoresAModuleWithTheObjectThatInitialized()
        {
            // UnreachableUrl is volatile, so a change made by the test thread is seen by the
            // monitor thread. Clearing it lets the monitor's next attempt succeed.
            TestEnroll.UnreachableUrl = "http://ca-comes-back/";
            int id = Register((EnrollParam.Url, "http://ca-comes-back/"));
            manager.InitializeEnrolls();
            Assert.Throws<InvalidDataException>(() => manager.GetEnrollmentObject(id));

            TestEnroll.UnreachableUrl = null;
            // The loop polls up to 100 times with 100 ms sleeps, about ten seconds, for the
            // monitor to start serving the CA.
            manager.StartMonitoring(1);
            IDssEnroll restored = null;
            for (int i = 0; i < 100 && restored == null; i++)
            {
                try { restored = manager.GetEnrollmentObject(id); }
                catch (InvalidDataException) { Thread.Sleep(100); }
            }

            // The object served after recovery is one whose Initialize completed, shown by
            // Initialized being true.
            Assert.True(((TestEnroll)restored).Initialized);
        }

        [Fact]
        public void EnrollModeKeepsAReadOnlyAdminReadOnly()
        {
            // Three combinations of the four flags. All set except the third gives ADMIN_READONLY.
            // All clear gives ADMIN_FULL. Only the third set gives USER_UNREGISTERED.
            Assert.Equal(EnrollWorkFlowMode.ADMIN_READONLY, EnrollManager.GetEnrollMode(true, true, false, true));
            Assert.Equal(EnrollWorkFlowMode.ADMIN_FULL, EnrollManager.GetEnrollMode(false, false, false, false));
            Assert.Equal(EnrollWorkFlowMode.USER_UNREGISTERED, EnrollManager.GetEnrollMode(false, false, true, false));
        }

        [Fact]
        public void EnablingRunsTheModuleTestAndDataChangesStopOnceInitialized()
        {
            int broken = Register((EnrollParam.Url, "fail"));
            // The CA is marked disabled directly in the store, so the following SetEnrollState
            // call is a real switch from off to on.
            store.Items.Single().Enabled = false;

            // Enabling runs the module's Initialize. Its failure comes out as
            // InvalidOperationException, and the stored Enabled flag stays false.
            Assert.Throws<InvalidOperationException>(() => manager.SetEnrollState(broken, true));
            Assert.False(store.Items.Single().Enabled);

            // Once initialized, a new registration, a removal and a second InitializeEnrolls all
            // throw InvalidOperationException. The refused registration carries a non-empty
            // message.
            manager.InitializeEnrolls();
            var refused = Assert.Throws<InvalidOperationException>(() => Register());
            Assert.False(string.IsNullOrEmpty(refused.Message));
            Assert.Throws<InvalidOperationException>(() => manager.RemoveEnroll(broken));
            Assert.Throws<InvalidOperationException>(() => manager.InitializeEnrolls());
        }

        [Fact]
        public void DisabledCaWithValidationModeServesStatusOnly()
        {
            int id = Register((EnrollParam.ValidationMode, "Online"));
            int off = Register((EnrollParam.ValidationMode, "Disabled"));
            // Both CAs are disabled; they differ only in validation mode, Online versus Disabled.
            manager.SetEnrollState(id, false);
            manager.SetEnrollState(off, false);

            manager.InitializeEnrolls();

            // A disabled CA is never served for enrollment. With Online validation it is still
            // served for online status; with Disabled validation it is served for neither.
            Assert.Throws<InvalidDataException>(() => manager.GetEnrollmentObject(id));
            Assert.Equal(id, manager.GetEnrollmentObjectForOnlineStatus(id).Description.Id);
            Assert.Throws<InvalidDataException>(() => manager.GetEnrollmentObjectForOnlineStatus(off));
        }

        [Fact]
        public void FailedRegistrationIsRolledBack()
        {
            // The type is read before the store's type list is emptied, so registration can be
            // attempted with it. The registration must throw and leave no CA in the store.
            var type = manager.EnrollTypes[0];
            store.Types.Clear();

            Assert.ThrowsAny<Exception>(() => manager.RegisterEnroll(new Dictionary<EnrollParam, string>(), type));
            Assert.Empty(store.Items);
        }

        [Fact]
        public void MonitoringStartsOnlyOnceAndAfterInitialization()
        {
            Register();
            // Before initialization, an interval of 0 is accepted, while an interval of 30 throws
            // InvalidOperationException.
            manager.StartMonitoring(0);
            Assert.Throws<InvalidOperationException>(() => manager.StartMonitoring(30));

            manager.InitializeEnrolls();
            // After initialization the first start succeeds, and a second start throws.
            manager.StartMonitoring(30);
            Assert.Throws<InvalidOperationException>(() => manager.StartMonitoring(30));
        }
    }
}
