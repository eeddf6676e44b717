/*
 * Abstract base that keeps the data source info for subclasses, which emit C# or Java source text
 * with optional closing text.
 */
using System;
using System.CodeDom.Compiler;
using ElraNo.net.obteren.arrow.datasource;

namespace ElraNo.net.obteren.arrow.utils
{
  /// <summary>
  /// Contains code that is common across our single file code generators.
  /// </summary>
  public abstract class DatasourceCodeGenerator
  {
    /// <summary>
    /// Set only by the constructor; subclasses read it when generating.
    /// </summary>
    protected IDataSourceInfo Info;

    protected DatasourceCodeGenerator(IDataSourceInfo info)
    {
      Info = info;
    }

    public abstract string CSharpGenerate(String name);

    /// <summary>
    /// Returns an empty string unless overridden, so appending it is harmless.
    /// </summary>
    public virtual string CSharpGenerateEnd(String name)
    {
      return "";
    }

    public abstract string JavaGenerate(String name);

    public virtual string JavaGenerateEnd(String name)
    {
      return "";
    }

    /// <summary>
    /// If true, then generate the rest full api, default=false.
    /// </summary>
    public bool IsRestFul { get; set; }
  }
}
