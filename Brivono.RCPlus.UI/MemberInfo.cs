/*
 * MemberInfo holds one member's account details as properties that only the class itself can set,
 * so callers treat an instance as read-only. It is built in one of two ways. The public
 * constructor takes values that are already split out and parses the three date strings itself.
 * FromXml reads each field by name from a reply's data element through helper methods with
 * fallback values, and amounts go through GetAmount. ToString exposes the user name for display.
 */
using System;
using Brivono.Utils;
using System.Reflection;
using System.Xml;

namespace Brivono.RCPlus.UI
{
    /// <summary>
    /// Snapshot of a member's account details as reported by the site.
    /// </summary>
    public class MemberInfo
    {
        /// <summary>
        /// Amounts, points and flags are stored exactly as passed, and only the three date strings
        /// are parsed, with the current culture's formats, so the same text can give different
        /// dates on machines with different regional settings.
        /// </summary>
        public MemberInfo(long userId, string userName, string displayName, bool isDisabled, int groupId, string groupName, int modelId, string modelName, string dateRegistered, string dateLastLogon, string ipRegistered, string ipLastLogon, bool isVip, string dateExpiration, float amount_rmb, float amount_usd, float amount_eur, int points, string email)
        {
            UserId = userId;
            UserName = userName;
            DisplayName = displayName;
            IsDisabled = isDisabled;
            GroupId = groupId;
            GroupName = groupName;
            ModelId = modelId;
            ModelName = modelName;

            // An empty or unparseable date string leaves the property null instead of throwing.
            DateTime parsedDate;
            if (DateTime.TryParse(dateRegistered, out parsedDate))
            {
                DateRegistered = parsedDate;
            }
            else
            {
                DateRegistered = null;
            }

            // parsedDate is shared by all three parses, but a failed parse is always followed by
            // an explicit null, so a date from an earlier field never leaks into a later one.
            if (DateTime.TryParse(dateLastLogon, out parsedDate))
            {
                DateLastLogon = parsedDate;
            }
            else
            {
                DateLastLogon = null;
            }

            IpRegistered = ipRegistered;
            IpLastLogon = ipLastLogon;
            Email = email;
            IsVIP = isVip;

            // The expiration date is parsed on its own, apart from isVip. A VIP member with an
            // unreadable expiration still has IsVIP true and DateExpiration null.
            if (DateTime.TryParse(dateExpiration, out parsedDate))
            {
                DateExpiration = parsedDate;
            }
            else
            {
                DateExpiration = null;
            }

            AmountRMB = amount_rmb;
            AmountUSD = amount_usd;
            AmountEUR = amount_eur;
            Points = points;
        }

        /// <summary>
        /// When FromXml finds no UserId element, this holds -1. SessionManager compares this id
        /// with the locally loaded user to decide whether to switch local profiles.
        /// </summary>
        public long UserId { get; private set; }

        public string UserName { get; private set; }

        public string DisplayName { get; private set; }

        public bool IsDisabled { get; private set; }

        public int GroupId { get; private set; }

        public string GroupName { get; private set; }

        public int ModelId { get; private set; }

        public string ModelName { get; private set; }

        public DateTime? DateRegistered { get; private set; }

        public DateTime? DateLastLogon { get; private set; }

        public string IpRegistered { get; private set; }

        public string IpLastLogon { get; private set; }

        public string Email { get; private set; }

        public bool IsVIP { get; private set; }

        public DateTime? DateExpiration { get; private set; }

        public float AmountRMB { get; private set; }

        public float AmountUSD { get; private set; }

        public float AmountEUR { get; private set; }

        public int Points { get; private set; }

        /// <summary>
        /// Returns the user name, so lists and combo boxes show that name.
        /// </summary>
        public override string ToString()
        {
            return UserName;
        }

        /// <summary>
        /// FromXml needs this constructor so its object initializer can set the private setters. It
        /// skips the public constructor's date parsing.
        /// </summary>
        private MemberInfo()
        {
        }

        /// <summary>
        /// Builds the member from a reply's data element. Missing ids become -1, and missing
        /// amounts and points become 0. Missing strings become "", and missing dates become
        /// 1970-01-01 rather than null, unlike the constructor. IsDisabled is always false here.
        /// </summary>
        public static MemberInfo FromXml(XmlElement elemData)
        {
            // This one value is passed as the fallback for all three date fields, so a missing
            // date reads as 1970-01-01, not as null.
            var defaultTimeValue = new DateTime(1970, 1, 1);
            return new MemberInfo()
            {
                UserId = elemData.GetValueByInnerTextInt32("UserId", null, -1),
                UserName = elemData.GetValueByInnerText("UserName", null, ""),
                DisplayName = elemData.GetValueByInnerText("DisplayName", null, ""),
                IsDisabled = false,
                GroupId = elemData.GetValueByInnerTextInt32("GroupId", null, -1),
                GroupName = elemData.GetValueByInnerText("GroupName", null, ""),
                ModelId = elemData.GetValueByInnerTextInt32("ModelId", null, -1),
                ModelName = elemData.GetValueByInnerText("ModelName", null, ""),
                DateRegistered = elemData.GetValueByInnerTextDateTime("DateRegistered", null, defaultTimeValue),
                DateLastLogon = elemData.GetValueByInnerTextDateTime("DateLastLogon", null, defaultTimeValue),
                IpRegistered = elemData.GetValueByInnerText("IpRegistered", null, ""),
                IpLastLogon = elemData.GetValueByInnerText("IpLastLogon", null, ""),
                IsVIP = elemData.GetValueByInnerTextBoolean("IsVIP", null, false),
                DateExpiration = elemData.GetValueByInnerTextDateTime("DateExpiration", null, defaultTimeValue),
                AmountRMB = GetAmount(elemData, "AmountRMB"),
                AmountUSD = GetAmount(elemData, "AmountUSD"),
                AmountEUR = GetAmount(elemData, "AmountEUR"),
                Points = elemData.GetValueByInnerTextInt32("Points", null, 0),
                Email = elemData.GetValueByInnerText("Email", null, ""),
            };
        }

        /// <summary>
        /// Amounts may carry decimals ("12.50"); missing or bad values give 0.
        /// </summary>
        private static float GetAmount(XmlElement elemData, string name)
        {
            float value;
            // Invariant culture makes the dot the decimal separator whatever the machine's
            // settings. For example, "12.50" gives 12.5, and "1e3" gives 1000 because
            // NumberStyles.Float allows exponents. "12,50" fails because thousands separators are
            // not allowed, so it falls back to 0, the same as a missing element, which arrives
            // here as "".
            return float.TryParse(elemData.GetValueByInnerText(name, null, ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0f;
        }

    }
}
