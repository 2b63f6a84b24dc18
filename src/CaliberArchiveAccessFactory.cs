/*
 * Supplies callers with the list of accounting archives and with the access object that serves a
 * given archive key. GetArchives puts the organization archive first and then the custom archives.
 * It leaves out any archive whose key is named by a non-sort archive's SortKey. Both access
 * objects are kept in fields and share this object's login data and Transaction; each GetArchives
 * call replaces them with new instances.
 */
using System;
using System.Collections.Generic;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using System.Collections;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 核算辅助档案访问类工厂
    /// </summary>
    public class CaliberArchiveAccessFactory : AccessBase
    {
        private CustomArchiveAccess CustomArchiveAccessInstance;
        private OrganAccess OrganAccessInstance;

        public CaliberArchiveAccessFactory(LoginData objLogin, TransactionWrapper tran)
            : base(objLogin, tran)
        {
        }

        public ArchiveCollection GetArchives()
        {
            ArchiveCollection pArchives = new ArchiveCollection();

            #region 组织
            OrganAccessInstance = new OrganAccess(GetLoginData(), Transaction);
            pArchives.Add(OrganAccessInstance.GetArchive("Organ"));
            #endregion

            #region 自定义核算类型
            CustomArchiveAccessInstance = new CustomArchiveAccess(GetLoginData(), Transaction);
            ArchiveCollection CustomArchives = CustomArchiveAccessInstance.GetArchives();

            // Keys are gathered first and removed in a second loop, so the collection is not
            // changed while it is being enumerated.
            ArrayList keys = new ArrayList();

            foreach (Archive p in CustomArchives)
            {
                // A non-sort archive that has a sort archive names it through SortKey, and that
                // key is then removed from the list.
                if (p.IsSort == false && p.HasSortArchive == true)
                {
                    keys.Add(p.SortKey);
                }
            }

            foreach (String key in keys)
            {
                CustomArchives.Remove(key);                
            }

            foreach (Archive p in CustomArchives)
            {
                pArchives.Add(p);
            }
            #endregion

            return pArchives;
        }

        /// <summary>
        /// 取得核算访问类实例
        /// </summary>
        /// <param name="cKey">核算类型标识</param>
        /// <returns>访问类实例</returns>
        public ICaliberArchiveAccess GetCaliberAccessInstance(String cKey)
        {
            // Only the key "Organ" maps to OrganAccess. Every other key, including unknown ones,
            // gets the CustomArchiveAccess instance, which is created on first use and reused
            // afterwards.
            if (cKey == "Organ")
            {
                if (null == OrganAccessInstance)
                {
                    OrganAccessInstance = new OrganAccess(GetLoginData(), Transaction);
                }

                return OrganAccessInstance;
            }
            else
            {
                if (null == CustomArchiveAccessInstance)
                {
                    CustomArchiveAccessInstance = new CustomArchiveAccess(GetLoginData(), Transaction);
                }
            
                return CustomArchiveAccessInstance;
            }
        }
    }
}
