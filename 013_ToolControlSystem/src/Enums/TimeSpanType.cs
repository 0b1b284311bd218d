/*
 * Two implicit values: TimeSpan is 0 and the default, and SinceLastScheduled is 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace ToolControlSystem.Enums
{
    //***************************************************************************
    public enum TimeSpanType
    {
        TimeSpan,
        SinceLastScheduled,
    }//enum
}//namespace
