//不修改GetUpdateCodeAccessInstance()方法的情况下，
//添加修改修改代码类型需要修改如下几个地方
//
//1.添加一种修改方式的枚举值，在UpdateCodeEnum类型中
//2.实现自己的类型，继承IUpdateCode
//
////////////////////////
using SELSARO.U8.Budget.BO;
using static SELSARO.U8.Budget.BO.BGEnum;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 使用这个类来获得CodeUpdate的负责类
    /// </summary>
    public class UpdateCodeFactory : AccessBase
    {


        public UpdateCodeFactory(LoginData objLogin, TransactionWrapper tran)
            : base(objLogin, tran)
        {

        }
        /// <summary>
        /// Each returned object shares this factory's login data and transaction, so its work joins
        /// the caller's transaction.
        /// </summary>
        public IUpdateCode GetUpdateCodeAccessInstance(UpdateCodeEnum key)
        {
            switch (key)
            {
                case UpdateCodeEnum.Data:
                    return new UpdateDataCodeAccess(this.GetLoginData(), this.Transaction);
                case UpdateCodeEnum.Cel:
                    return new UpdateCellCodeAccess(this.GetLoginData(), this.Transaction);
                case UpdateCodeEnum.Expression:
                    return new UpdateExprCodeAccess(this.GetLoginData(), this.Transaction);
                // Any enum value without a case here gives null, so callers need to check the
                // result before use; each new UpdateCodeEnum value needs its own case with its
                // IUpdateCode type.
                default: return null;
            }
        }
    }
}
