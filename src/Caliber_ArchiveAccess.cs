using System.Collections;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
        /// <summary>
        /// Archive lookups that an archive source provides for calibre sets, keyed by cKey.
        /// </summary>
        public interface ICaliberArchiveAccess
        {
            #region 档案

            /// <summary>
            /// 根据 ID 得到档案信息
            /// </summary>
            /// <param name="cKey"></param>
            /// <returns></returns>
            Archive GetArchive(string cKey);

            /// <summary>
            /// 得到档案字段信息
            /// </summary>
            /// <param name="cKey"></param>
            /// <returns></returns>
            ArchiveColumnCollection GetArchiveColumns(string cKey);

            /// <summary>
            /// 判断档案是否存在
            /// </summary>
            /// <param name="cKey"></param>
            /// <returns></returns>
            bool ContainArchive(string cKey);

            /// <summary>
            /// 判断档案名称是否已经存在
            /// </summary>
            /// <param name="cName"></param>
            /// <returns></returns>
            bool ContainArchiveName(string cName);

            #endregion

            #region 档案项

            /// <summary>
            /// 判断是否含有口径集基础数据档案项
            /// </summary>
            /// <param name="cKey"></param>
            /// <param name="items"></param>
            /// <param name="delItems"></param>
            /// <returns></returns>
            bool ContainCaliberItems(string cKey, CaliberItemCollection items, out CaliberItemCollection delItems);

            /// <summary>
            /// 得到全部口径集基础数据档案项
            /// </summary>
            /// <param name="cKey"></param>
            /// <returns></returns>
            CaliberItemCollection GetCaliberItems(string cKey);

            /// <summary>
            /// 根据 items 中的项，得到口径集基础数据档案项
            /// </summary>
            /// <param name="cKey"></param>
            /// <param name="items"></param>
            /// <returns></returns>
            CaliberItemCollection GetCaliberItems(string cKey, CaliberItemCollection items);

            /// <summary>
            /// 取一个口径集基础数据档案项
            /// </summary>
            /// <param name="cKey"></param>
            /// <param name="caliberCode"></param>
            /// <returns></returns>
            CaliberItem GetCaliberItem(string cKey, string caliberCode);

            /// <summary>
            /// 得到口径集对应档案的字段及字段项
            /// </summary>
            /// <param name="cKey"></param>
            /// <param name="items"></param>
            /// <param name="columnNames"></param>
            /// <returns></returns>
            ArchiveColumnData GetCaliberArchiveColumnData(string cKey, CaliberItemCollection items, ArrayList columnNames);
            #endregion
        }

        /// <summary>
        /// Reference checks run before an archive or its items are removed; GetErrorMessage gives
        /// the reason after a check returns true.
        /// </summary>
        public interface ICaliberArchiveUsed
        {
            /// <summary>
            /// 检查档案是否引用
            /// </summary>
            /// <param name="cKey"></param>
            /// <param name="cName"></param>
            /// <returns></returns>
            bool IsArchiveUsed(string cKey, string cName);
            /// <summary>
            /// 返回错误信息
            /// </summary>
            /// <returns></returns>
            string GetErrorMessage();
            /// <summary>
            /// 检查档案项是否引用
            /// </summary>
            /// <param name="cKey"></param>
            /// <param name="itemCodes"></param>
            /// <returns></returns>
            bool IsArchiveItemsUsed(string cKey, ArrayList itemCodes);
        }
}
