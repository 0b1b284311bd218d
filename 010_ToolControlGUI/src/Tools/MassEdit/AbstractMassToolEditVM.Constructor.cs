using System.Collections.Generic;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.MassEdit
{
   public abstract partial class AbstractMassToolEditVM<T_REQUEST>
   {
      /// <summary>
      /// Loads the location tree and the locations once, so each target's device can be found in
      /// memory while the mass edit items are built.
      /// </summary>
      protected AbstractMassToolEditVM(T_REQUEST editRequest, IDisplayManagerInfo info, int localDeviceId)
         : base(editRequest, $"{GUIStrings.Editing}: {GUIStrings.Tools}", info)
      {
         mInfo = info;
         mLocalDeviceId = localDeviceId;

         using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
         {
            conn.Open();
            mLocationTree = new LocationTreeDb(conn).GetCompleteLinkList();
            mLocations = new WcfLocationGetter(conn).GetAll();
         }
      }
   }
}
