// Stand-in for the ThingMagic MercuryAPI Gen2 protocol settings (called members only; 009 names
// ThingMagic.Gen2 as a namespace).
namespace ThingMagic.Gen2
{
    public enum Session
    {
        S0 = 0,
        S1 = 1,
        S2 = 2,
        S3 = 3
    }

    public enum Tari
    {
        TARI_25US = 0,
        TARI_12_5US = 1,
        TARI_6_25US = 2
    }

    public enum LinkFrequency
    {
        LINK250KHZ = 250,
        LINK320KHZ = 320,
        LINK640KHZ = 640
    }

    public enum TagEncoding
    {
        FM0 = 0,
        M2 = 1,
        M4 = 2,
        M8 = 3
    }

    public enum Target
    {
        A,
        B,
        AB,
        BA
    }

    public abstract class Q
    {
    }

    public class DynamicQ : Q
    {
    }

    public class StaticQ : Q
    {
        public StaticQ(byte initialQ)
        {
            InitialQ = initialQ;
        }

        public byte InitialQ { get; }
    }
}
