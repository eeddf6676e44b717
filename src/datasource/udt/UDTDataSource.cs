/*
 * Base for rdlx datasource entries. Subclasses fill the protected datasource field, and the
 * Datasource property returns it.
 */
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public abstract class UdtDataSource : UdtItem
  {
    protected IDataSourceInfo datasource;

    #region Properties

    public virtual IDataSourceInfo Datasource
    {
      get { return datasource; }
    }

    #endregion Properties    
  }

}
