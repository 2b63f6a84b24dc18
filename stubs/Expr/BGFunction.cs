// Stand-in for the outside expression parser (not the parser itself), written from its callers
// (src/UpdateCodeBase.cs): a GETBG call's arguments as ExpressionParse.GetBGFunction reads them.
namespace UFIDA.U8.Framework.Expr
{
	/// <summary>
	/// A GETBG call read from a formula: its first argument, the budget version, without the quotes
	/// that a literal version is written in (a bare word such as 预算版本号 stays as written).
	/// </summary>
	public class BGFunction
	{
		private string mVersionCode;

		public string VersionCode
		{
			get { return mVersionCode; }
			set { mVersionCode = value; }
		}
	}
}
