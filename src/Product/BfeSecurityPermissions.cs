/*
 * Supplies a fixed map from well-known Windows account SIDs to the registry rights each should
 * hold on BFE registry keys. The Permissions property hands out the one shared static dictionary,
 * so any caller that edits it changes the map for every later reader.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Alvovio.Diag.Products.Product
{
    /// <summary>
    /// This class holds the permissions required to manage the BFE Registry Keys
    /// </summary>
    class BfeSecurityPermissions
    {
        /// <summary>
        /// Gets the BFE security Permissions
        /// </summary>
        public static Dictionary<WellKnownSidType, System.Security.AccessControl.RegistryRights> Permissions
        {
            get
            {
                return S_ListBfeSecurity;
            }
        }

        /// <summary>
        /// Four entries: LocalSystem and built-in Administrators get FullControl, built-in Users
        /// get ExecuteKey, and the World SID gets ReadKey.
        /// </summary>
        static Dictionary<WellKnownSidType, System.Security.AccessControl.RegistryRights> S_ListBfeSecurity = new Dictionary<WellKnownSidType, System.Security.AccessControl.RegistryRights>()
        {
            {WellKnownSidType.LocalSystemSid, System.Security.AccessControl.RegistryRights.FullControl},
            {WellKnownSidType.BuiltinAdministratorsSid, System.Security.AccessControl.RegistryRights.FullControl},
            {WellKnownSidType.BuiltinUsersSid, System.Security.AccessControl.RegistryRights.ExecuteKey},
            {WellKnownSidType.WorldSid, System.Security.AccessControl.RegistryRights.ReadKey},
        };
    }    
}
