using System.Collections.Generic;
using Database;
using Database.Update;
using Tests.Database;
using ToolControlGUI.Locations;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlGUI
{
    /// <summary>
    /// The location types the locations tab offers to create under an org location, read from the
    /// profile the super user holds at the root of an admin database.
    /// </summary>
    [Collection("Database")]
    public class LocationCreateTypesTests
    {
        [Fact]
        public void EachCreatePermissionOffersTheTypeItNames()
        {
            using (var db = new TestDatabase())
            {
                var tableCreation = new TableCreation(db.Connection, TableCreation.DatabaseTargets.Admin);
                tableCreation.CreateDatabaseTablesFromScratch();
                tableCreation.DefaultTableInitialization(false);
                new ProfileDb(db.Connection, false).Add(new WcfProfile { Id = 50, Name = "Org creator", Permissions = new[]
                {
                    new WcfPermission(Permissions.CreateOrgLocation, true), new WcfPermission(Permissions.CreateWorkplace, false)
                } });
                new EmployeeLocationProfilesDb(db.Connection).Add(new WcfProfileToLocation { OwnerID = 1, ProfileID = 50, LocationID = EventLog.ROOT_LOCATION_ID });

                Assert.Equal(new List<LocationTypes> { LocationTypes.OrgLocation },
                    LocationMainEditorVM.TypesUserCanCreateUnderLocationType(LocationTypes.OrgLocation, EventLog.ROOT_LOCATION_ID, 1, db.Connection));
            }
        }
    }
}
