/*
 * Saves, loads and deletes SynStyle records together with their expression lists by combining
 * SynStyleAccess and SynExprAccess on one shared TransactionWrapper. Each write opens the wrapper,
 * begins a serializable transaction, runs the child accessors, commits, and on any exception rolls
 * back and rethrows; the wrapper is closed in finally. Reads attach the expressions to a style
 * only after the style itself has been found.
 */
using System.Data;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	public class SynAccess : AccessBase
	{
		public SynAccess(LoginData objLogin, TransactionWrapper objTrans)
			: base(objLogin, objTrans)
		{
		}

		public bool Update(SynStyleCollection objs)
		{
			base.Transaction.Open();
			base.Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				// For each style, the stored expressions for its SynCode are removed before its
				// ExprCollection is written, so the saved set matches the in-memory one; the
				// styles themselves are saved after the loop, in the same transaction.
				foreach (SynStyle  item in objs)
				{
					new SynExprAccess(base.GetLoginData(), base.Transaction).Delete(item.SynCode);
					new SynExprAccess(base.GetLoginData(), base.Transaction).Update(item.ExprCollection);
                }
                new SynStyleAccess(base.GetLoginData(), base.Transaction).Update(objs);
				base.Transaction.Commit();
				return true;
			}
			catch (System.Exception ex)
			{
				base.Transaction.RollBack();
				throw ex;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		public bool UpdateMast(SynStyleCollection objs)
		{
			base.Transaction.Open();
			base.Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				new SynStyleAccess(base.GetLoginData(), base.Transaction).UpdateMast(objs);
				base.Transaction.Commit();
				return true;
			} 
			catch (System.Exception ex)
			{
				base.Transaction.RollBack();
				throw ex;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		public SynStyle GetSynStyle(string synCode)
		{
			base.Transaction.Open();
			try
			{
				SynStyle  tmp = new SynStyle();
                // The placeholder object is replaced by the lookup result, which may be null;
                // expressions are loaded only for a found style, and null is returned otherwise.
                tmp = new SynStyleAccess(base.GetLoginData(), base.Transaction).GetSynStyle(synCode);
                if (tmp != null)
                {
                    tmp.ExprCollection = new SynExprAccess(base.GetLoginData(), base.Transaction).GetSynExprs(synCode);
                }
				return tmp;
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		public SynStyleCollection SelectAll(string designUnit, string versionCode, int beginMonth, int endMonth)
		{
			return null;			
		}


		public SynStyleCollection SelectAll()
		{
			try
			{
                return new SynStyleAccess(base.GetLoginData(), base.Transaction).GetSynStyles();
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
		}

        public bool Delete(string synCode)
        {
            base.Transaction.Open();
            base.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // Expressions are removed before the style row inside one transaction, so a
                // failure in either step rolls back both.
                new SynExprAccess(base.GetLoginData(), base.Transaction).Delete(synCode);
                new SynStyleAccess(base.GetLoginData(), base.Transaction).Delete(synCode);
                base.Transaction.Commit();
                return true;
            }
            catch (System.Exception ex)
            {
                base.Transaction.RollBack();
                throw ex;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
    }
}
