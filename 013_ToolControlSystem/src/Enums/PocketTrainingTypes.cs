/*
 * Ways a pocket was trained, numbered explicitly 0 to 7, with Undefined as 0.
 */
namespace ToolControlSystem.Enums
{
  public enum PocketTrainingTypes
  {
    Undefined = 0,
    LegacyImport = 1,
    NewFoam = 2,
    FullDrawer = 3,
    Individual = 4,
    Modern = 5,
    SPECIAL_DRAWER_TRAINING = 6,
    STANDARD_TRAINING = 7,
  }
}
