/*
 * Data types a user-defined field can hold, numbered 1 to 5. Zero has no name.
 */
using System;


namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(LocalizedEnumConverter))]
    public enum UserDefinedFieldDataTypes
    {
        Integer = 1,
        Decimal = 2,
        Date = 3,
        Text = 4,
        Boolean = 5
    }//enum
}//namespace
