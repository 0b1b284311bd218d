using System;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using GuiShared.GuiUpdaters;
using Tests.Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;
using static GuiShared.Events;

namespace Tests.GuiShared
{
    public class GuiUpdaterTests
    {
        [Fact]
        public void StatusTypeGuiUpdaterRefusesABadEditThenWritesLogsAndAnnouncesAGoodOne()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var getter = new WcfStatusTypeGetter(db.Connection);

                var bad = getter.GetByPrimaryKey((int)ToolStatuses.Lost);
                bad.NameText = null;
                var refused = Assert.Throws<ToolControlValidationException>(() => new StatusTypeGuiUpdater(bad).ValidateUpdate(db.ConnectionString));
                Assert.Equal(ValidationErrorTypes.MissingRequired, Assert.Single(refused.ValidationErrors).Type);

                var good = getter.GetByPrimaryKey((int)ToolStatuses.Lost);
                good.Background = "#123456";
                var updater = new StatusTypeGuiUpdater(good);
                updater.ValidateUpdate(db.ConnectionString);

                var events = new EventAggregator(null);
                int? announcedId = null;
                WcfEventLog[] published = null;
                events.GetEvent<StatusTypeUpdateEvent>().Subscribe(id => announcedId = id, ThreadOption.PublisherThread, true);
                events.GetEvent<EventUpdateEvent>().Subscribe(logs => published = logs, ThreadOption.PublisherThread, true);

                updater.ManageUpdate(new LogInfo(db.ConnectionString, -1, DateTime.UtcNow), events, true);

                Assert.Equal("#123456", new WcfStatusTypeGetter(db.Connection).GetByPrimaryKey((int)ToolStatuses.Lost).Background);
                Assert.Equal(LogActions.StatusTypeBackgroundColorChanged, Assert.Single(published).Action);
                Assert.Contains(new WcfEventLogGetter(db.Connection).GetAll(), l => l.Action == LogActions.StatusTypeBackgroundColorChanged);
                Assert.Equal((int)ToolStatuses.Lost, announcedId);
            }
        }
    }
}
