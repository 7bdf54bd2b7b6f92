/*
 * Drives a support SDK reached only through reflection on the type held in helpshiftType. Every
 * public method first checks that type and silently does nothing while it is null, so it must be
 * assigned before Init or any other call. Each call gets the singleton through static getInstance
 * and invokes a member on it. ShowFAQs and ShowConversation push a metadata dictionary through
 * updateMetaData just before opening their screen, so the screen sees the current player data.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;  
using System.Reflection;   
using System.Collections.Generic;  

namespace DalneRio
{
    public class SWHelpshiftWrapper
    {
        public static string helpshiftAppKey;
        public static string helpshiftDomainName;
        public static string helpshiftAndroidAppId;
        public static string helpshiftIOSAppId;

         /// <summary>
         /// Assigned outside this class; while it stays null every method below is a no-op.
         /// </summary>
         public static Type helpshiftType = null;

        public static void Init()
        {
            if (helpshiftType != null)
            {                        
                // getInstance is static, so it is invoked with a null target and no arguments; the
                // object it returns is the receiver for the later calls.
                var getInstanceMethod = helpshiftType.GetMethod("getInstance");
                var thisHelpShift = getInstanceMethod.Invoke( null, null);
                var allMethods = helpshiftType.GetMethods();
                // Picks the overload by name and zero parameters instead of GetMethod("install"),
                // which throws AmbiguousMatchException when several overloads share the name; a
                // parameterless install must exist for the Invoke below to work.
                var installMethod = allMethods.FirstOrDefault(method => method.Name == "install" && method.GetParameters().Count() == 0);
                installMethod.Invoke(thisHelpShift, null);                
            }
        }

        /// <summary>
        /// Optional player details copied into the metadata dictionary; fields left null are still
        /// sent, as null values under their keys.
        /// </summary>
        public sealed class UserMeta 
        {
            public string serverId;
            public string userId;
            public string userName;
            public string userLevel;
            public string userVIPLevel;
            public string userCreationDate;
            public string userGuildName;
        }

        public static void  ShowFAQs( UserMeta metaData)
        {
            if (helpshiftType != null)
            {                        
                var getInstanceMethod = helpshiftType.GetMethod("getInstance");
                var thisHelpShift = getInstanceMethod.Invoke( null, null);
                var updateMetaDataMethod = helpshiftType.GetMethod("updateMetaData");
                var metadisc = new Dictionary<string, object>();
                // Always sent, even when metaData is null; PlayerPrefs.GetString returns an empty
                // string if "6wUserId" was never saved.
                metadisc["6w_account_id"] = PlayerPrefs.GetString("6wUserId");
                 
                if (metaData != null)
                {
                    metadisc["server_id"] = metaData.serverId;;
                    metadisc["user_id"] = metaData.userId;
                    metadisc["user_name"] =metaData.userName;
                    metadisc["user_level"] = metaData.userLevel;
                    metadisc["user_vip_level"] = metaData.userVIPLevel;
                    metadisc["user_creation_date"]= metaData.userCreationDate;
                    metadisc["user_guild_name"] = metaData.userGuildName;
                }
                // The whole dictionary is wrapped as the single argument of updateMetaData.
                object[] parametersArray = new object[] { metadisc };
                // Runs before showFAQs so the opened screen carries this metadata.
                updateMetaDataMethod.Invoke(thisHelpShift, parametersArray);
                var allMethods = helpshiftType.GetMethods();
                var showFAQsMethod = allMethods.FirstOrDefault(method => method.Name == "showFAQs" && method.GetParameters().Count() == 0);
                showFAQsMethod.Invoke(thisHelpShift, null);                
            }
        }

        public static void  ShowConversation( UserMeta metaData)
        {
            if (helpshiftType != null)
            {
                var getInstanceMethod = helpshiftType.GetMethod("getInstance");
                var thisHelpShift = getInstanceMethod.Invoke( null, null);
                var updateMetaDataMethod = helpshiftType.GetMethod("updateMetaData");
                var metadisc = new Dictionary<string, object>();
                // Same payload as ShowFAQs: with null metaData only the account id key is sent.
                metadisc["6w_account_id"] = PlayerPrefs.GetString("6wUserId");
                 
                if (metaData != null)
                {
                    metadisc["server_id"] = metaData.serverId;
                    metadisc["user_id"] = metaData.userId;
                    metadisc["user_name"] =metaData.userName;
                    metadisc["user_level"] = metaData.userLevel;
                    metadisc["user_vip_level"] = metaData.userVIPLevel;
                    metadisc["user_creation_date"]= metaData.userCreationDate;
                    metadisc["user_guild_name"] = metaData.userGuildName;
                }
                object[] parametersArray = new object[] { metadisc };
                updateMetaDataMethod.Invoke(thisHelpShift,parametersArray );

                var allMethods = helpshiftType.GetMethods();
                // The parameterless overload is selected for the same ambiguity reason as install
                // in Init.
                var showConversationMethod = allMethods.FirstOrDefault(method => method.Name == "showConversation" && method.GetParameters().Count() == 0);
                showConversationMethod.Invoke(thisHelpShift, null);                
            }
        }
        
        public static void SetSDKLanguage(string locale)
        {
            if (helpshiftType != null)
            {
                var getInstanceMethod = helpshiftType.GetMethod("getInstance");
                var thisHelpShift = getInstanceMethod.Invoke( null, null);
                var setSDKLanguageMethod = helpshiftType.GetMethod("setSDKLanguage");
                object[] parametersArray = new object[] { locale };
                // The locale string is passed unchanged as the only argument.
                setSDKLanguageMethod.Invoke(thisHelpShift, parametersArray);
            }
        }

        public static void RegisterDeviceToken(string token)
        {
            if (helpshiftType != null)
            {
                var getInstanceMethod = helpshiftType.GetMethod("getInstance");
                var thisHelpShift = getInstanceMethod.Invoke( null, null);
                var registerDeviceTokenMethod = helpshiftType.GetMethod("registerDeviceToken");
                object[] parametersArray = new object[] { token};
                // The token is passed unchanged; with a null helpshiftType it is dropped without
                // error.
                registerDeviceTokenMethod.Invoke(thisHelpShift, parametersArray);
            }
        }

    }
}
