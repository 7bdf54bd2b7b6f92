// Stand-in for the F.O.X SDK's event (the vendor SDK is not rebuilt): a name and the public
// fields that SWFoxWrapper sets by reflection.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cyz
{
    public class FoxEvent
    {
        public string eventName;
        public Dictionary<string, string> eventParams;
        public double price;
        public string sku;
        public string currency;
        public int quantity;

        public FoxEvent(string eventName)
        {
            this.eventName = eventName;
        }

        public override string ToString()
        {
            string text = "FoxEvent(" + eventName;
            if (eventParams != null)
            {
                text += ", eventParams={" + string.Join(", ", eventParams.Select(p => p.Key + "=" + p.Value)) + "}";
            }
            if (sku != null || currency != null || quantity != 0 || price != 0)
            {
                text += ", price=" + price.ToString(CultureInfo.InvariantCulture) + ", sku=" + sku
                    + ", currency=" + currency + ", quantity=" + quantity;
            }
            return text + ")";
        }
    }
}
