/*
 * Holds the Gen2 radio parameters for a ThingMagic reader. These are read from and written to JSON
 * by ThingMagicReaderSettingsSerializer and applied by TagReader.SetConfiguration. LogInfo writes
 * each field as "Name = value; ", and shows only the Q setting that is in effect.
 */
using System;
using System.Text;

namespace ToolControlDevice.Hardware.RfidReaders.ThingMagicReader
{
    [Serializable]
    public class RfidConfigSettings
    {
        public ThingMagic.Gen2.Session Session;

        public ThingMagic.Gen2.Tari Tari;

        public ThingMagic.Gen2.LinkFrequency LinkFrequency;

        /// <summary>
        /// When true, SetConfiguration uses dynamic Q and ignores StaticQ.
        /// </summary>
        public bool UseDynamicQ;

        public byte StaticQ;

        public ThingMagic.Gen2.TagEncoding TagEncoding;

        public ThingMagic.Gen2.Target Target;

        public int ReadPower;

        /// <summary>
        /// Chooses the antennas for which TagReader builds read plans: all connected ports, antenna
        /// 1 or antenna 2.
        /// </summary>
        public RfidAntennaTargetSettings AntennaTargetSetting;

        /// <summary>
        /// TagReader.MilliSecsToScan reads and writes this value directly.
        /// </summary>
        public int DefaultScanTimeMsecs;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(String.Format("{0} = {1}; ", nameof(this.Session), this.Session));
            sb.Append(String.Format("{0} = {1}; ", nameof(this.Tari), this.Tari));
            sb.Append(String.Format("{0} = {1}; ", nameof(this.LinkFrequency), this.LinkFrequency));
            // For example, with UseDynamicQ true the text holds "UseDynamicQ = True; " and no
            // StaticQ entry. With it false, the text holds "StaticQ = n; " instead.
            if (this.UseDynamicQ)
            {
                sb.Append(String.Format("{0} = {1}; ", nameof(this.UseDynamicQ), this.UseDynamicQ));
            }
            else
            {
                sb.Append(String.Format("{0} = {1}; ", nameof(this.StaticQ), this.StaticQ));
            }
            sb.Append(String.Format("{0} = {1}; ", nameof(this.TagEncoding), this.TagEncoding));
            sb.Append(String.Format("{0} = {1}; ", nameof(this.Target), this.Target));
            sb.Append(String.Format("{0} = {1}; ", nameof(this.ReadPower), this.ReadPower));
            sb.Append(String.Format("{0} = {1}; ", nameof(this.AntennaTargetSetting), this.AntennaTargetSetting));
            sb.Append(String.Format("{0} = {1}; ", nameof(this.DefaultScanTimeMsecs), this.DefaultScanTimeMsecs));

            return sb.ToString();
        }
    }
}
