/*
 * Starts a tracking SDK and reports purchases by invoking static methods, through reflection, on
 * the type held in partytrackType. It reads the app id, key and debug flag from
 * SWSDKData.Instance. Both methods do nothing while that type is null.
 */
using UnityEngine;
using System;
using System.Reflection;   

namespace DalneRio
{
    public class SWPartyTrackWrapper : MonoBehaviour
    {        
        public static Type partytrackType = null;

        public static void Init()
        {
            if (partytrackType != null)
            {                        
                int id = 0;
                string key = "0";
                // A non-numeric id leaves id at 0 and start still runs with it; for example "1234"
                // gives 1234, while "abc" gives 0.
                Int32.TryParse(SWSDKData.Instance.partytrackAndroidAppId, out id);
                key = SWSDKData.Instance.partytrackAndroidAppKey;
                object[] appIDKeyParametersArray = new object[] {id, key};
                var partytrackInitMethod = partytrackType.GetMethod("start");
                partytrackInitMethod.Invoke(null, appIDKeyParametersArray);

                // openDebugInfo is called only after start has run.
                if (SWSDKData.Instance.debugOn)
                {
                   var partytrackOpenDebugTraceMethod  = partytrackType.GetMethod("openDebugInfo");
                   partytrackOpenDebugTraceMethod.Invoke(null,null);
                }
            }
        }

        public static void LogIapPurchase(string sku, float val, string currency)
        {
            if (partytrackType != null)
            {
                // Arguments in order: sku, a fixed quantity of 1, currency, and the price widened
                // from float to double.
                object[] sendPaymentParameters = new object[] { sku, 1, currency, (double)val };
                var partytrackLogMethod = partytrackType.GetMethod("sendPayment");
                partytrackLogMethod.Invoke(null, sendPaymentParameters);
            }
        }

    }
}
