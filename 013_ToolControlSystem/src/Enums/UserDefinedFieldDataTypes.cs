using System;


namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(LocalizedEnumConverter))]
    public enum UserDefinedFieldDataTypes
    {
        /// <summary>
        /// Starts at 1, so an unset field (0) matches no data type.
        /// </summary>
        Integer = 1,
        Decimal = 2,
        Date = 3,
        Text = 4,
        Boolean = 5,
        String = 6,
        DateTime = 7,
        StringMax = 8,
        TrueFalse = 9,
        Checkbox = 10,
        Number = 11,
        TextBox = 12,
        ComboBoxInt = 13,
        DoubleClickDropDown = 14,
        IntegerNumeric = 15,
        Int = 16,
        ValueList = 17,
    }//enum
}//namespace
