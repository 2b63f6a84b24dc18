using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Subject mapping packets (one per control account) in the order added.</summary>
	public class SubjectContradistinguishPacketCollection : Collection<SubjectContradistinguishPacket>
	{
	}
}
