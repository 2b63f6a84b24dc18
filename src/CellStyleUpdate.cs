/*
 * Rewrites codes inside the stored cell-style files of forms. A Hashtable maps old codes to new
 * ones, and Key selects which kind of code to change. UpdateStyleCell loads each form's style
 * through FormAccess and parses every cell note as XML inside a wrapper element. It changes
 * matching Code, HypCode or ItemCode values, writes the note back and then saves the style buffer
 * and, for list forms, the style option XML. Key and ItemTable should both be set before
 * UpdateStyleCell runs, since matching nodes are looked up in the table by their current code.
 */
using System;
using System.Xml;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Utility = SELSARO.U8.Budget.SystemFramework.Utility;
namespace SELSARO.U8.Budget.Access
{
	public class CellStyleUpdate
	{
		private string key="";
		private System.Collections.Hashtable table;
		private LoginData loginData;
		private TransactionWrapper trans;
		private CELL50LibU.CellClass styleCell;

		public CellStyleUpdate(LoginData objLogin, TransactionWrapper tran) 
		{
			loginData=objLogin;
			trans=tran;
		}

		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				key=value;
			}
		}

		public System.Collections.Hashtable ItemTable
		{
			get
			{
				return table;
			}
			set
			{
				table=value;
			}
		}

		public void UpdateStyleCell()
		{
			FormAccess facess=new FormAccess(this.loginData,this.trans);
			// Forms of the seven types returned by GetAllFormTypes are loaded once; each form is
			// then read, rewritten and saved in turn.
			FormCollection collection=facess.GetForms(GetAllFormTypes());
			foreach(Form form in collection)
			{
				StyleData o=facess.GetStyleData(form.Code);
				styleCell=Utility.CellFunction.GetCellFromStream(o.StyleFile);
				// Only the first sheet is scanned, and notes are written back to sheet 0 as well.
				int iSheetIndex=0;
				for(int iColIndex=0;iColIndex<styleCell.GetCols(iSheetIndex);iColIndex++)
				{
					for(int iRowIndex=0;iRowIndex<styleCell.GetRows(iSheetIndex);iRowIndex++)
					{
						string szTmpNote=styleCell.GetCellNote(iColIndex,iRowIndex,iSheetIndex);
						XmlDocument xmlDoc=new XmlDocument();
						xmlDoc.XmlResolver=null;
						// The note is wrapped in root tags so that a fragment with several
						// top-level elements still parses. An empty note gives a root with no
						// children and is skipped. A note that is not well-formed XML makes
						// LoadXml throw, which ends the whole run.
						xmlDoc.LoadXml("<root>"+szTmpNote+"</root>");
						if(!xmlDoc.DocumentElement.HasChildNodes)
						{
							continue;
						}
						// Key is inserted into the XPath, so only Archive elements whose Key
						// attribute equals it are remapped.
						XmlNodeList archives=xmlDoc.DocumentElement.SelectNodes("ItemGroup/Archive[@Key='"+key+"']");
						if(archives.Count>0)
						{
							ConvertCaliberToNewCode(archives,table);
							string newCode=DealInnerXml(xmlDoc.InnerXml);
							styleCell.SetCellNote(iColIndex,iRowIndex,0,newCode);
						}

						// For Item, codes under ItemGroup/Item and a top-level Item are both
						// remapped. Each write-back serialises the whole current document, so a
						// later SetCellNote also carries the earlier changes.
						if(key=="Item")
						{
							XmlNodeList itemGroupNodeList=xmlDoc.DocumentElement.SelectNodes("ItemGroup");
							if(itemGroupNodeList.Count>0)
							{
								ConvertItemToNewCode(itemGroupNodeList,table);
								string newCode=DealInnerXml(xmlDoc.InnerXml);
								styleCell.SetCellNote(iColIndex,iRowIndex,0,newCode);
							}

							XmlNode itemNode=xmlDoc.DocumentElement.SelectSingleNode("Item");
							if(itemNode!=null)
							{
								// A top-level Item must carry a Code attribute. The note is
								// written back even when that code has no entry in the table.
								string strOldItemCode=itemNode.Attributes["Code"].Value;
								if(table.ContainsKey(strOldItemCode))
								{
									string strNewItemCode=table[strOldItemCode].ToString();
									itemNode.Attributes["Code"].Value=strNewItemCode;
								}
								string newCode=DealInnerXml(xmlDoc.InnerXml);
								styleCell.SetCellNote(iColIndex,iRowIndex,0,newCode);
							}
						}
						if(key=="Hypothesis")
						{
							XmlNode hypothNode=xmlDoc.DocumentElement.SelectSingleNode("Hypothesis");
							if(hypothNode!=null)
							{
								// The hypothesis code is held in the text of a HypCode child,
								// which must exist, not in an attribute.
								string strOldHypCode=hypothNode.SelectSingleNode("HypCode").InnerText;
								if(table.ContainsKey(strOldHypCode))
								{
									string strNewHypCode=table[strOldHypCode].ToString();
									hypothNode.SelectSingleNode("HypCode").InnerText=strNewHypCode;
								}
								string newCode=DealInnerXml(xmlDoc.InnerXml);
								styleCell.SetCellNote(iColIndex,iRowIndex,0,newCode);
							}
						}
					}
				}

				// SaveToBuffer fills result with the style bytes, which replace StyleFile before
				// SaveStyleData stores them.
				object result=null;
				styleCell.SaveToBuffer(ref result);
				o.StyleFile=(byte[])result;
				if(o.Form.IsListForm)
				{
					string newOption=ConvertStyleOptionToNewCodeWhenListForm(o.StyleOption,table);
					o.StyleOption=newOption;
				}
				facess.SaveStyleData(o);
				Utility.CellFunction.Dispose(styleCell);
			}
		}

		private BGEnum.FormType[] GetAllFormTypes()
		{
			BGEnum.FormType[] types=new BGEnum.FormType[]
			{
				BGEnum.FormType.Monthly,
				BGEnum.FormType.Quarter,
				BGEnum.FormType.Inner,
				BGEnum.FormType.Output,
				BGEnum.FormType.Special,
				BGEnum.FormType.NormalFreeList,
				BGEnum.FormType.SpecialFreeList
			};
			return types;
		}

		private void ConvertCaliberToNewCode(XmlNodeList archiveNodeList, System.Collections.Hashtable table)
		{
			foreach(XmlNode eachNode in archiveNodeList)
			{
				string strOldCode=eachNode.Attributes["Code"].Value;
				if(table.ContainsKey(strOldCode))
				{
					string strNewCode=table[strOldCode].ToString();
					eachNode.Attributes["Code"].Value=strNewCode;
				}
			}
		}

		private void ConvertItemToNewCode(XmlNodeList itemGroupNodeList, System.Collections.Hashtable table)
		{
			foreach(XmlNode itemGroupNode in itemGroupNodeList)
			{
				XmlNode itemNode=itemGroupNode.SelectSingleNode("Item");
				if(itemNode!=null)
				{
					string strOldItemCode=itemNode.Attributes["Code"].Value;
					if(table.ContainsKey(strOldItemCode))
					{
						string strNewItemCode=table[strOldItemCode].ToString();
						itemNode.Attributes["Code"].Value=strNewItemCode;
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty string for empty input, and returns the input unchanged when the root
		/// or its first child has no children. Otherwise only the children of the root's first
		/// child are scanned, and in each of them the first Title with Type='ItemTarget' gets its
		/// ItemCode remapped.
		/// </summary>
		private string ConvertStyleOptionToNewCodeWhenListForm(string styleOptionXml, System.Collections.Hashtable table)
		{
			if(styleOptionXml=="")
				return "";
			XmlDocument xmlDoc=new XmlDocument();
			xmlDoc.XmlResolver=null;
			xmlDoc.LoadXml(styleOptionXml);
			if(!xmlDoc.DocumentElement.HasChildNodes)
				return styleOptionXml;
			if(!xmlDoc.DocumentElement.ChildNodes[0].HasChildNodes)
				return styleOptionXml;

			foreach(XmlNode eachNode in xmlDoc.DocumentElement.ChildNodes[0].ChildNodes)
				{
					XmlNode titleNode=eachNode.SelectSingleNode("Title[@Type='ItemTarget']");
					if(titleNode!=null)
					{
						string strOldCode=titleNode.Attributes["ItemCode"].Value;
						if(table.ContainsKey(strOldCode))
						{
							string strNewCode=table[strOldCode].ToString();
							titleNode.Attributes["ItemCode"].Value=strNewCode;
						}
					}
				}

			return xmlDoc.InnerXml;
		}

		/// <summary>
		/// Strips the root wrapper added before LoadXml: "&lt;root&gt;" is 6 characters and
		/// "&lt;/root&gt;" 7. So for "&lt;root&gt;&lt;Item Code="A"/&gt;&lt;/root&gt;" (29
		/// characters), Substring(6, 16) yields "&lt;Item Code="A"/&gt;". This relies on the root
		/// having children, which the skip in UpdateStyleCell ensures.
		/// </summary>
		private string DealInnerXml(string innerXml)
		{
			string result=innerXml.Substring(6,innerXml.Length-13);
			return result;

		}
	}
}
