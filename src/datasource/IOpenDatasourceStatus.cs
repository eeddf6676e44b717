namespace ElraNo.net.obteren.arrow.datasource
{
	/// <summary>
	/// Used to show status and allow for cancelling of the lengthy connection etablishment to an XML file (for Mspmo).
	/// </summary>
	public interface IOpenDatasourceStatus
	{
		void SetProfileName(string name);
        void SetDatasourceConnectionString(string connectionString);
        bool IsCancelled { get; }
    }
}
