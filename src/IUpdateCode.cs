/*
 * Declares one update operation that takes a key and a Hashtable of values.
 */
using System.Collections;

namespace SELSARO.U8.Budget.Access
{
    public interface IUpdateCode
    {
        void Update(string key, Hashtable ht);
    }
}
