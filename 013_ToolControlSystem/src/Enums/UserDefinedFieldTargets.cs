/*
 * Targets for user-defined fields, 1 and 2. Zero is unnamed.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    public enum UserDefinedFieldTargets
    {
        MasterTool = 1,
        Tool = 2
    }//enum
}//namespace
