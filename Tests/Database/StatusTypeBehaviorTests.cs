using System;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using Database.UpdateManagers;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.Database
{
    [Collection("Database")]
    public class StatusTypeBehaviorTests
    {
        [Fact]
        public void OnlyAProtectedStatusTypeMayBeManagedOutOfBox()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var lost = new WcfStatusTypeGetter(db.Connection).GetByPrimaryKey((int)ToolStatuses.Lost);
                Assert.False(lost.Protected);
                lost.Behavior = StatusTypeBehaviors.ManagedOutOfBox;

                var error = Assert.Single(new StatusTypeUpdater(lost).Validate(new LogInfo(db.Connection, -1, DateTime.UtcNow)));
                Assert.Equal(ValidationErrorTypes.OutOfRange, error.Type);
            }
        }
    }
}
