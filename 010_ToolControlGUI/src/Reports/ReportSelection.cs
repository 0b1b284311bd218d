/*
 * An immutable entry in the report list, covering both built-in report types and saved custom
 * reports. Its display name marks custom reports by whether they have an owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Reports
{
   public class ReportSelection : IScreenObject, I_IdObject, IHotLinkListProvider
   {
      public Int32 Id { get; }
      public ReportTypes ReportType { get; }
      public String Name { get; }
      public String DisplayName { get; }
      public String Description { get; }
      public Int32? Owner { get; }
      public String Data { get; }
      public Boolean IsBuiltInReport { get; }
      
      public ReportSelection(Int32 id, ReportTypes reportType, String name, String description, Int32? owner, String data)
      {
         Id = id;
         ReportType = reportType;
         
         Name = name;

         Description = description;
         Owner = owner;
         Data = data;

         // Built-in means the id equals a defined ReportTypes value, so a custom report whose id
         // matched one would also be treated as built-in.
         IsBuiltInReport = Enum.IsDefined(typeof(ReportTypes), Id);
         
         if (IsBuiltInReport == true)
         {
            DisplayName = Name;
         }
         else if (Owner == null)
         {
            // Reports with no owner get one surrogate-pair marker after the name; owned reports
            // get the different pair below.
            DisplayName = Name + " " + '\uD83D' + '\uDC65';
         }
         else
         {
            DisplayName = Name + " " + '\uD83D' + '\uDC64';
         }
      }


      /// <summary>
      /// No hot-link options are offered for any report selection.
      /// </summary>
      public List<HotLinkOption> GetHotLinkOptions(Boolean isSingleSelection)
      {
         return new List<HotLinkOption>();
      }
   }
}
