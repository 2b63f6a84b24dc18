/*
 * Keeps CaliberContent objects by key, using an ArrayList for the keys in the order they were
 * first added and a Hashtable from each key to its object. Add changes both together, so Count and
 * enumeration follow the list. Enumeration yields the keys, not the objects.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace SELSARO.U8.Budget.Access
{
    public class CaliberContentCollection
    {
        ArrayList caliberKeys = new ArrayList();
        Hashtable ht = new Hashtable();

        public CaliberContentCollection()
        { }

        public void Add(CaliberContent obj)
        {
            // An object whose key is already present is dropped silently, and the first one added
            // for that key stays.
            if (!caliberKeys.Contains(obj.CaliberKey))
            {
                caliberKeys.Add(obj.CaliberKey);
                ht.Add(obj.CaliberKey, obj);
            }
        }

        public bool Contain(string caliberKey)
        { 
            return caliberKeys.Contains(caliberKey);
        }

        /// <summary>
        /// 取对象
        /// </summary>
        public CaliberContent this[string caliberKey]
        {
            get
            {
                // An unknown key gives null instead of throwing.
                if (Contain(caliberKey))
                    return (CaliberContent)ht[caliberKey];
                else
                    return null;
            }
        }

        /// <summary>
        /// 对象集合的大小
        /// </summary>
        public int Count
        {
            get { return caliberKeys.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return caliberKeys.GetEnumerator();
        }
    }
}
