using ElraNo.net.obteren.arrow.data_objects;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public abstract class UdtBodyItem : UdtItem
  {
    public enum CONTENT
    {
      TEXT,
      TABLE,
      CHART,
      GAUGE,
      TAG,
      MIXED
    }

    protected CONTENT content;

    #region Properties

    public CONTENT Content
    {
      get { return content; }
    }
    /// <summary>
    /// array of datasource names that needed to be opened to run this item.
    /// </summary>
    public abstract string[] Datasources { get; }
    /// <summary>
    /// array of variable names that needed to be opened to run this item.
    /// </summary>
    public abstract string[] Variables { get; }

    public abstract CombinedDocument OpenXmlDoc { get; set; }

    #endregion // Properties
  }
}
