/*
 * Stores the latest integer reading for each enum code and serialises the readings for messages
 * and logs. Add overwrites an existing code, so each code appears at most once, and GetValue
 * returns null for a code that was never added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class GenericHealth<T_KEY_TYPE> where T_KEY_TYPE : Enum, IConvertible
    {
        private readonly Dictionary<T_KEY_TYPE, int> mHealthData;

        public GenericHealth()
        {
            mHealthData = new Dictionary<T_KEY_TYPE, int>();
        }

        public void Clear()
        {
            mHealthData.Clear();
        }

        public void Add(T_KEY_TYPE code, int value)
        {
            if(mHealthData.ContainsKey(code))
            {
                mHealthData[code] = value;
                return;
            }            

            mHealthData.Add(code, value);
        }

        public int? GetValue(T_KEY_TYPE code)
        {
            return mHealthData.ContainsKey(code) ? mHealthData[code] : (int?)null;
        }

        public List<byte> GetData()
        {        
            var result = new List<byte>();

            foreach(var keyValue in mHealthData)
            {
                // Each entry becomes three bytes in dictionary enumeration order. The first is the
                // code's value via IConvertible.ToByte, which throws OverflowException outside
                // 0-255. The other two are the reading's bytes at indexes 0 and 1 from the GetByte
                // extension.
                result.Add(keyValue.Key.ToByte(null));
                result.Add(keyValue.Value.GetByte(0));
                result.Add(keyValue.Value.GetByte(1));
            }

            return result;
        }

        public string LogInfo()
        {            
            return string.Join("", mHealthData.Select(d => $" {d.Key}={d.Value};"));
        }
    }
}
