/*
 * Holds one key together with a list of code strings filed under it. The string constructor starts
 * a new one-item list, while the list constructor keeps the caller's list as given, so later adds
 * change that same list.
 */
using System;
using System.Collections;

namespace SELSARO.U8.Budget.Access
{
    public class CaliberContent
    {
        string cCaliberKey;
        ArrayList caliberCodes;

        public string CaliberKey
        {
            get { return this.cCaliberKey; }
            set { this.cCaliberKey = value; }
        }
        public ArrayList CaliberCodeList
        {
            get { return this.caliberCodes; }
            set { this.caliberCodes = value; }
        }

        public CaliberContent(string key, ArrayList codeList)
        { 
            this.cCaliberKey = key;
            this.caliberCodes = codeList;
        }

        public CaliberContent(string key, string code)
        {
            this.cCaliberKey = key;
            this.caliberCodes = new ArrayList();
            this.caliberCodes.Add(code);
        }

        /// <summary>
        /// Adding a code already present does nothing, so adding "A" twice leaves one entry; the
        /// list must not be null here.
        /// </summary>
        public void CodeListAdd(string caliberCode)
        {
            if (!this.caliberCodes.Contains(caliberCode))
                this.caliberCodes.Add(caliberCode);
        }

    }
}
