/*
 * Builds and reads TambourImageModes as a combination of the BeforeSingle and AfterSingle flags.
 * GenerateTambourImageMode and DeconstructTamboutImageMode work on the bits and accept any mix.
 * IsBefore and IsAfter match only the listed values and throw on anything else.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class TambourImageModesHelpers
    {
        public static TambourImageModes GenerateTambourImageMode(bool beforeSingle = default(bool), bool afterSingle = default(bool))
        {
            // Starts from Disabled and ORs in each requested flag, so (true, true) yields
            // BeforeSingle | AfterSingle and (false, false) yields Disabled.
            var result = TambourImageModes.Disabled;
            if (beforeSingle)
            {
                result |= TambourImageModes.BeforeSingle;
            }

            if (afterSingle)
            {
                result |= TambourImageModes.AfterSingle;
            }

            return result;
        }

        public static (bool DuringSingle, bool AfterSingle) DeconstructTamboutImageMode(this TambourImageModes mode)
        {
            // The first tuple element, DuringSingle, reports the BeforeSingle flag.
            return (mode.HasFlag(TambourImageModes.BeforeSingle), mode.HasFlag(TambourImageModes.AfterSingle));
        }

        public static bool IsBefore(this TambourImageModes mode)
        {
            switch (mode)
            {
                case TambourImageModes.BeforeSingle:
                // Default answers true in both IsBefore and IsAfter.
                case TambourImageModes.Default:
                {
                    return true;
                }

                case TambourImageModes.Disabled:
                case TambourImageModes.AfterSingle:
                {
                    return false;
                }

                default:
                    // An unlisted value made only of the two known bits throws
                    // NotSupportedException. A value carrying any other bit throws
                    // NotImplementedException.
                    if ((mode & ~(TambourImageModes.BeforeSingle | TambourImageModes.AfterSingle)) == 0)
                    {
                        throw new NotSupportedException(mode.ToString());
                    }
                    else
                    {
                        throw new NotImplementedException(mode.ToString());
                    }
            }
        }

        public static bool IsAfter(this TambourImageModes mode)
        {
            switch (mode)
            {
                case TambourImageModes.Disabled:
                case TambourImageModes.BeforeSingle:
                {
                    return false;
                }

                case TambourImageModes.AfterSingle:
                case TambourImageModes.Default:
                {
                    return true;
                }

                default:
                    // Same split as in IsBefore: known bits in an unlisted combination give
                    // NotSupportedException, and foreign bits give NotImplementedException.
                    if ((mode & ~(TambourImageModes.BeforeSingle | TambourImageModes.AfterSingle)) == 0)
                    {
                        throw new NotSupportedException(mode.ToString());
                    }
                    else
                    {
                        throw new NotImplementedException(mode.ToString());
                    }
            }
        }
    }
}
