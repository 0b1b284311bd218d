/*
 * Models a license read from XML and works out what it grants. A license counts as legacy when its
 * ExpirationDate string is set: the flat fields inherited from LicenseInfoLegacy then decide the
 * entitlement properties. Otherwise the Products list decides them, and each product carries its
 * own support date and demo flag. Dates are kept as yyyy-MM-dd strings and parsed against the
 * current clock on every property read, so results change as days pass.
 * GetOverridesForSerialization picks XML overrides by signature version, so that older licenses
 * serialize without the elements that their version's XML form does not contain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ToolControlSystem
{
    [Serializable]
    [XmlInclude(typeof(LicenseInfoLegacy))]
    public class LicenseInfo : LicenseInfoLegacy
    {
        /// <summary>
        /// The Code using this (if LicenseSignatureVersion != CurrentLicenseSignatureVersion)
        /// must be verified and modified along with this value.
        /// </summary>
        [XmlIgnore]
        public const int CurrentLicenseSignatureVersion = 2;
        /// <summary>
        /// Chooses the override set in GetOverridesForSerialization. It is itself hidden from the
        /// XML for legacy and version-0 licenses, so when the element is absent on reading it stays
        /// 0.
        /// </summary>
        public int LicenseSignatureVersion { get; set; }

        /// <summary>
        /// Any non-null ExpirationDate marks the license as legacy, including an empty string.
        /// </summary>
        [XmlIgnore]
        public bool IsLegacy => ExpirationDate != null;

        [XmlIgnore]
        public bool IsLegacyExpired 
        {
            get 
            {
                if (IsLegacy)
                {
                    // The added day keeps the license valid through the day after its stated date.
                    // For a stated day D, D+1 < today first holds on day D+2. A malformed date
                    // makes ParseExact throw.
                    return LicenseProductInfo.ExpirationDateParse(ExpirationDate).AddDays(1)
                            < DateTime.Now.Date;
                }

                return false;
            }
        }

        [XmlIgnore]
        public bool CustomerApiEnabled => Products?.Any(p => p.AllowCustomerApi && !p.IsExpired) ?? false;

        [XmlArray]
        public List<LicenseProductInfo> Products { get; set; }

        [XmlIgnore]
        public DateTime ExpirationDateTime
        {
            get
            {
                // The result is the earliest of the legacy date and every product's support date.
                List<DateTime> expirationDates = new List<DateTime>();

                if (IsLegacy)
                {
                    expirationDates.Add(LicenseProductInfo.ExpirationDateParse(ExpirationDate));
                }

                if (Products != null)
                {
                    // Reading SupportExpirationDate here stores a default date one year from now
                    // on any product that had none, so that product contributes that date.
                    expirationDates.AddRange(Products.Select(p => LicenseProductInfo.ExpirationDateParse(p.SupportExpirationDate)));
                }

                if (expirationDates.Count > 0)
                {
                    return expirationDates.Min();
                }
                else
                {
                    // With no dates to compare, a fixed date is returned instead of throwing on
                    // Min of an empty list.
                    return new DateTime(2000, 1, 1);
                }
            }
        }

        [XmlIgnore]
        public bool AllowServiceInstallation
        {
            get
            {
                // Legacy licenses allow installation until expired. Product licenses need at least
                // one product that allows installation and whose demo period has not ended.
                if (IsLegacy)
                {
                    return !IsLegacyExpired;
                }

                if(Products != null)
                {
                    // Non-demo products never report demo expiry, so for them only the
                    // AllowServiceInstallation flag matters.
                    return Products.Any(p => p.AllowServiceInstallation && !p.IsDemoExpired);
                }

                return false;
            }
        }

        [XmlIgnore]
        public bool IsServiceDemoExpired
        {
            get
            {
                if (IsLegacy)
                {
                    return !IsLegacyExpired;
                }

                if (Products != null)
                {
                    // True when some product grants service installation but is a demo past its
                    // support date. A null list gives false.
                    return Products.Any(p => p.AllowServiceInstallation && p.IsDemoExpired);
                }

                return false;
            }
        }

        [XmlIgnore]
        public bool AllowToolCribInstance
        {
            get
            {
                if (IsLegacy)
                {
                    return !IsLegacyExpired;
                }

                if (Products != null)
                {
                    // Any product with at least one instance whose demo period has not ended is
                    // enough.
                    return Products.Any(p => (!p.IsDemoExpired) && p.NumberOfToolCribInstances > 0);
                }

                return false;
            }
        }

        [XmlIgnore]
        public bool IsToolCribInstanceDemoExpired
        {
            get
            {
                if (IsLegacy)
                {
                    return !IsLegacyExpired;
                }

                if (Products != null)
                {
                    // True when a product that carries instances is a demo past its support date.
                    return Products.Any(p => p.IsDemoExpired && p.NumberOfToolCribInstances > 0);
                }

                return false;
            }
        }

        [XmlIgnore]
        public int NumberOfToolCribInstances
        {
            get
            {
                if (IsLegacy)
                {
                    // A legacy license grants its ToolCribInstancesMaximum until it expires, then
                    // none.
                    return !IsLegacyExpired ? ToolCribInstancesMaximum : 0;
                }

                if (Products != null)
                {
                    // Demo-expired products contribute nothing. For example, a full product with 2
                    // instances and an expired demo with 3 give 2.
                    return Products.Where(p => !p.IsDemoExpired).Sum(p => p.NumberOfToolCribInstances);
                }

                return 0;
            }
        }

        [XmlIgnore]
        public int NumberOfToolCribSeats
        {
            get
            {
                // Seats are only counted for product licenses. The two sums use different filters:
                // seats drop out when a product is past support at all, while instances drop out
                // only on demo expiry. For example, seats 10 and 5 with 2 instances give 13, and
                // the result goes negative when instances exceed seats.
                if (IsLegacy == false && Products != null)
                {
                    return Products.Where(p => !p.IsExpired).Sum(p => p.NumberOfToolCribSeats) - 
                        NumberOfToolCribInstances;
                }

                return 0;
            }
        }

        [XmlIgnore]
        public int NumberOfApiUsers
        {
            get
            {
                // API users of products still within support, plus one when the customer API is
                // enabled. For example, 3 and 2 with the API enabled give 6.
                int externalApis = Products?.Where(p => !p.IsExpired).Sum(p => p.AdditionalApiUsers) ?? 0;
                int customerApi = CustomerApiEnabled ? 1 : 0;
                return externalApis + customerApi;
            }
        }

        /// <summary>
        /// Legacy licenses and signature versions 0 and 1 get overrides that hide elements not part
        /// of their XML form. The current version gets null, which leaves the declared attributes
        /// in force.
        /// </summary>
        public XmlAttributeOverrides GetOverridesForSerialization()
        {
            if (IsLegacy)
            {
                return GetOverridesForLegacySerialization();
            }

            switch (LicenseSignatureVersion)
            {
                case 0: return GetOverridesForVersion0Serialization();
                case 1: return GetOverridesForVersion1Serialization();
                default:
                    // Only a version other than the current one is logged, and it still falls back
                    // to no overrides.
                    if (LicenseSignatureVersion != CurrentLicenseSignatureVersion)
                    {
                        Common.Log.Write(
                            $"{nameof(LicenseSignatureVersion)}: {LicenseSignatureVersion}; " +
                            $"{nameof(CurrentLicenseSignatureVersion)}: {CurrentLicenseSignatureVersion}");
                    }
                    return null;
            }
        }

        private XmlAttributeOverrides GetOverridesForLegacySerialization()
        {
            // Legacy hides Products, then extends the same object with the version-0 set, which in
            // turn adds the version-1 set. Each older form therefore hides everything that the
            // newer ones hide.
            var overrides = new XmlAttributeOverrides();

            var xmlAttributes = new XmlAttributes();
            xmlAttributes.XmlIgnore = true;
            xmlAttributes.XmlElements.Add(new XmlElementAttribute("Products"));
            overrides.Add(typeof(LicenseInfo), "Products", xmlAttributes);

            return GetOverridesForVersion0Serialization( overrides);
        }

        /// <summary>
        /// Hides IsNotDemo and LicenseSignatureVersion, then hands the same object on to add the
        /// version-1 entries. The optional parameter lets a caller either start a fresh set or
        /// extend one.
        /// </summary>
        private XmlAttributeOverrides GetOverridesForVersion0Serialization( XmlAttributeOverrides overrides = null)
        {
            if (overrides == null)
            {
                overrides = new XmlAttributeOverrides();
            }

            var xmlAttributes = new XmlAttributes();
            xmlAttributes.XmlIgnore = true;
            xmlAttributes.XmlElements.Add(new XmlElementAttribute("IsNotDemo"));
            overrides.Add(typeof(LicenseProductInfo), "IsNotDemo", xmlAttributes);

            var xmlAttributesSig = new XmlAttributes();
            xmlAttributesSig.XmlIgnore = true;
            xmlAttributesSig.XmlElements.Add(new XmlElementAttribute("LicenseSignatureVersion"));
            overrides.Add(typeof(LicenseInfo), "LicenseSignatureVersion", xmlAttributesSig);

            return GetOverridesForVersion1Serialization(overrides);
        }

        /// <summary>
        /// Hides AdditionalApiUsers. As the end of the chain, this entry is included for every
        /// version below the current one.
        /// </summary>
        private XmlAttributeOverrides GetOverridesForVersion1Serialization(XmlAttributeOverrides overrides = null)
        {
            if (overrides == null)
            {
                overrides = new XmlAttributeOverrides();
            }

            var xmlAttributesApi = new XmlAttributes();
            xmlAttributesApi.XmlIgnore = true;
            xmlAttributesApi.XmlElements.Add(new XmlElementAttribute("AdditionalApiUsers"));
            overrides.Add(typeof(LicenseProductInfo), "AdditionalApiUsers", xmlAttributesApi);

            return overrides;
        }

        /// <summary>
        /// A null Products list logs no product entries. Each product is preceded by a dash line.
        /// </summary>
        public override string LogInfo()
        {
            var sb = new StringBuilder();

            sb.AppendLine("LicenseInfo");
            sb.AppendLine($"{nameof(LicenseSignatureVersion)} = {LicenseSignatureVersion}; ");
            sb.AppendLine(base.LogInfo());

            foreach (var p in Products ?? new List<LicenseProductInfo>())
            {
                sb.AppendLine("-");
                sb.AppendLine(p.LogInfo());
            }
            return sb.ToString();
        }
    }

    [Serializable]
    public class LicenseInfoLegacy
    {
        public string CompanyName { get; set; }
        public string CompanyLocation { get; set; }
        public string InstallationId { get; set; }
        public string ExpirationDate { get; set; }
        public int ToolCribInstancesMaximum { get; set; }
        public bool AdvancedFeaturesAllowed { get; set; }
        public string Signature { get; set; }

        /// <summary>
        /// The signature value is never written; only its presence is reported.
        /// </summary>
        public virtual string LogInfo()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CompanyName = " + CompanyName  + "; ");
            sb.AppendLine("CompanyLocation = " + CompanyLocation  + "; ");
            sb.AppendLine("InstallationId = " + InstallationId + "; ");
            sb.AppendLine("ExpirationDate = " + ExpirationDate + "; ");
            sb.AppendLine($"{nameof(ToolCribInstancesMaximum)} = {ToolCribInstancesMaximum}; ");
            sb.AppendLine($"{nameof(AdvancedFeaturesAllowed)} = {AdvancedFeaturesAllowed}; ");
            if (String.IsNullOrEmpty(Signature) == false)
            {
                sb.AppendLine("Signature present");
            }
            return sb.ToString();
        }
    }

    [Serializable]
    public class LicenseProductInfo
    {
        public bool IsNotDemo { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string BaseProductKey { get; set; }
        public bool AllowServiceInstallation { get; set; }
        public bool AllowSmartDevices { get; set; }

        /// <summary>
        /// Serialized under the element name AllowAdvancedFeatures, so license XML uses that name
        /// for this flag.
        /// </summary>
        [XmlElement("AllowAdvancedFeatures")]
        public bool AllowCustomerApi { get; set; }
        public int NumberOfToolCribInstances { get; set; }
        public int NumberOfToolCribSeats { get; set; }
        public int AdditionalApiUsers { get; set; }

        public static string ExpirationDateFormat => "yyyy-MM-dd";

        /// <summary>
        /// Exact invariant-culture parse. Any other layout throws FormatException, and null throws
        /// ArgumentNullException.
        /// </summary>
        public static DateTime ExpirationDateParse(string expirationDate)
        {
            return DateTime.ParseExact(expirationDate, ExpirationDateFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Non-throwing counterpart used by validation; on failure, result is left at its default.
        /// </summary>
        public static bool ExpirationDateTryParse(string expirationDate, out DateTime result)
        {
            return DateTime.TryParseExact(expirationDate, ExpirationDateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result);
        }

        private string mSupportExpirationDate;
        public string SupportExpirationDate {
            get
            {
                // An empty or whitespace stored date is replaced on first read with today plus one
                // year, and that value is kept. Later reads, serialization and signature checks
                // all see the replacement.
                if(string.IsNullOrWhiteSpace(mSupportExpirationDate))
                {
                    mSupportExpirationDate = DateTime.Now.AddYears(1)
                        .ToString(LicenseProductInfo.ExpirationDateFormat);
                }

                return mSupportExpirationDate;
            }
            set => mSupportExpirationDate = value;
        }
        [XmlIgnore]
        public bool IsExpired => LicenseProductInfo.ExpirationDateParse(SupportExpirationDate).AddDays(1)
                < DateTime.Now.Date;
        [XmlIgnore]
        public bool IsDemoExpired
        {
            get
            {
                // Only demo products, those with IsNotDemo false, can be demo-expired. Full
                // products always report false.
                if (IsNotDemo == false)
                {
                    return LicenseProductInfo.ExpirationDateParse(SupportExpirationDate).AddDays(1)
                        < DateTime.Now.Date;
                }

                return false;
            }
        }

        public virtual string LogInfo()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"{nameof(IsNotDemo)} = {IsNotDemo}; ");
            sb.AppendLine("PartNumber = " + PartNumber + "; ");
            sb.AppendLine("Description = " + Description + "; ");
            sb.AppendLine("BaseProductKey = " + BaseProductKey + "; ");
            sb.AppendLine($"{nameof(AllowServiceInstallation)} = {AllowServiceInstallation}; ");
            sb.AppendLine($"{nameof(AllowSmartDevices)} = {AllowSmartDevices}; ");
            sb.AppendLine($"{nameof(AllowCustomerApi)} = {AllowCustomerApi}; ");
            sb.AppendLine($"{nameof(NumberOfToolCribInstances)} = {NumberOfToolCribInstances}; ");
            sb.AppendLine($"{nameof(NumberOfToolCribSeats)} = {NumberOfToolCribSeats}; ");
            sb.AppendLine($"{nameof(AdditionalApiUsers)} = {AdditionalApiUsers}; ");
            sb.AppendLine("SupportExpirationDate = " + SupportExpirationDate + "; ");
            return sb.ToString();
        }
    }
}
