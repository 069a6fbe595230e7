/*
 * Stores passwords as objects under string keys. Registering or unregistering with a null or empty
 * key does nothing, and registering an existing key replaces its value. GetPassword returns null
 * for a missing key and throws for a null key.
 */
using System.Collections.Generic;

namespace PinPrintCom
{
    internal class PinPassword : Dictionary<string, object>
    {
        public void Regist(string szKey, object pValue)
        {
            if (string.IsNullOrEmpty(szKey))
            {
                return;
            }

            if (ContainsKey(szKey))
            {
                this[szKey] = pValue;
                return;
            }

            Add(szKey, pValue);
        }

        public void UnRegist(string szKey)
        {
            if (string.IsNullOrEmpty(szKey))
            {
                return;
            }

            this.Remove(szKey);
        }

        public object GetPassword(string szKey)
        {
            object pPassword;
            // A failed lookup sets pPassword to null, which is what is returned.
            TryGetValue(szKey, out pPassword);
            return pPassword;
        }
    }
}
