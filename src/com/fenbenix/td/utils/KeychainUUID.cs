/*
 * Returns the device identifier from SystemInfo, keeping it in UUID; ResetUUID clears that field
 * and reads it again.
 */
using UnityEngine;

namespace com.fenbenix.td.utils
{
    public static class KeychainUUID
    {
        private static string UUID;
    
        public static string GetUUID()
        {
            UUID = SystemInfo.deviceUniqueIdentifier;
            return UUID;
        }
    
        public static void ResetUUID()
        {
            UUID = null;
            GetUUID ();
        }
    }
}
