/*
 * Report attachment formats; Html and Tiff are marked obsolete but keep their numbers 1 and 4 for
 * backwards compatibility.
 */
using System;

namespace ToolControlSystem.Enums
{
  public enum ReportAttachmentTypes
  {
    Pdf = 0,
    [Obsolete("No longer supported, maintain for backwards compatibility")]
    Html = 1,
    Xlsx = 2,
    Txt = 3,
    [Obsolete("No longer supported, maintain for backwards compatibility")]
    Tiff = 4,
    Inline = 5,
  }
}
