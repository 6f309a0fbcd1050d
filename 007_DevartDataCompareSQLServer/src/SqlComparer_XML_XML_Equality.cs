using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed partial class SqlComparer_XML_XML_Equality : SqlComparer_XML_Base
	{
		/// <summary>
		/// XML-to-XML pairs never report an incompatible target.
		/// </summary>
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
	}
}
