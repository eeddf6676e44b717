/*
 * Base for a loaded rdlx file. Subclasses fill the variable, datasource and body item arrays,
 * which are exposed as arrays and searched by exact name.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public abstract class UdtFile : IDisposable
  {
    protected UdtVariable[] parameters;
    protected UdtDataSource[] dataSources;
    protected UdtBodyItem[] bodyItems;

    /// <summary>
    /// Disposes only the body items that implement IDisposable. The array must already be set.
    /// </summary>
    public void Dispose()
    {
      foreach (UdtBodyItem udtBodyItem in bodyItems)
        if (udtBodyItem is IDisposable)
          ((IDisposable) udtBodyItem).Dispose();
    }
    
    /// <summary>
    /// Used by user interface.
    /// </summary>
    public UdtVariable[] Parameters
    {
      get { return parameters; }
    }

    public UdtVariable GetParameter(string name)
    {
      // Each lookup returns the first entry whose Name equals the argument, or null if none does.
      return parameters.FirstOrDefault(rrp => rrp.Name == name);
    }
    
    /// <summary>
    /// Used by the user interface.
    /// </summary>
    public UdtDataSource[] DataSources
    {
      get { return dataSources; }
    }

    public UdtDataSource GetDatasource(string datasourceName)
    {
      return dataSources.FirstOrDefault(ds => ds.Name == datasourceName);
    }
    
    /// <summary>
    /// Used by the user interface.
    /// </summary>
    public UdtBodyItem[] BodyItems
    {
      get { return bodyItems; }
    }

    public UdtBodyItem GetBodyItem(string name)
    {
      return bodyItems.FirstOrDefault(rbi => rbi.Name == name);
    }
  }
}
