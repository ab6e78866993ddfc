/*
 * Immutable description of one column (table, name and SQL type) that AddColumn uses.
 */
namespace VALNOTRA.MaterialDataAccess
{
	public class ColumnInfo
	{
		public string TableName
		{
			get;
			private set;
		}
		public string ColumnName
		{
			get;
			private set;
		}
		public string ColumnType
		{
			get;
			private set;
		}
		public ColumnInfo(string tableName, string name, string type)
		{
			this.TableName = tableName;
			this.ColumnName = name;
			this.ColumnType = type;
		}
	}
}
