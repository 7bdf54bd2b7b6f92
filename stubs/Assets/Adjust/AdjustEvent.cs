// Stand-in for the Adjust SDK's event (the vendor SDK is not rebuilt): a token and an optional
// revenue.
using System.Globalization;
using UnityEngine;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public readonly string eventToken;
        public double? revenue;
        public string currency;

        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            // Unlike the Adjust SDK's setRevenue, this stub also records each call with CallRecord
            // before storing the amount and currency.
            CallRecord.Add("AdjustEvent", "setRevenue", amount, currency);
            revenue = amount;
            this.currency = currency;
        }

        public override string ToString()
        {
            if (revenue == null)
            {
                return "AdjustEvent(token=" + eventToken + ")";
            }
            return "AdjustEvent(token=" + eventToken + ", revenue="
                + revenue.Value.ToString(CultureInfo.InvariantCulture) + ", currency=" + currency + ")";
        }
    }
}
