using System;

namespace ElraNo.net.obteren.arrow.datasource
{
	/// <summary>
	/// For child controls to get/set stuff on parent tabControl.
	/// </summary>
	public interface IDataSourceParent
	{
		string ErrorText { set; }
		Exception DatasourceException { set; }

		string DataSourceName { set; }

		void DetermineEnables();
		void PopulateProfile();
	}
}
