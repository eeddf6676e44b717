/*
 * Base for rdlx variables. Name, Description and UdtGuid are read from the TemplateVar that the
 * subclass returns from Variable.
 */
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public abstract class UdtVariable : UdtItem
  {    
    #region Properties
    
    public override string Name
    {
      get { return Variable.Name; }
    }
    
    public override string Description
    {
      get { return Variable.Description; }
    }

    public override string UdtGuid
    {
      get { return Variable.UdtGuid; }
    }

    /// <summary>
    /// Variable definition.
    /// </summary>
    public abstract TemplateVar Variable { get; }

    #endregion // Properties
  }
}
