namespace VELNONIA.OzDCU {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="VELNONIA_OZ")]
	public class DBOzDataDataContext : System.Data.Linq.DataContext
	{
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
		public DBOzDataDataContext() : 
				base(global::VELNONIA.OzDCU.Properties.Settings.Default.VELNONIA_OZConnectionString, mappingSource)
		{
		}
		
		public DBOzDataDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public DBOzDataDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		public DBOzDataDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public DBOzDataDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public System.Data.Linq.Table<tbl_data> tbl_data
		{
			get
			{
				return this.GetTable<tbl_data>();
			}
		}
		
		public System.Data.Linq.Table<tbl_running_param> tbl_running_param
		{
			get
			{
				return this.GetTable<tbl_running_param>();
			}
		}
	}
}
#pragma warning restore 1591
