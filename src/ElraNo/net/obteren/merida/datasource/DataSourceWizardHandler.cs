/*
 * Prepares one template tag for the wizard: the constructor builds a DataSourceHandlerBase from
 * the tag stack, profile and template variables, and parses the tag's node as a SQL statement
 * against the profile's root. MetaDataTree then groups what that handler reports, and Select reads
 * or replaces the parsed statement.
 */
using System.Collections.Generic;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.ado.sql;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.tags;
using ElraNo.net.obteren.arrow.schedule;

// ReSharper disable once CheckNamespace
namespace ElraNo.net.obteren.merida.datasource
{
    public class DataSourceWizardHandler
  {
        #region Fields (4)

        private DataSourceProfile profile;
        private DataSourceHandlerBase handler;
        private BaseTag tagOn;

        private SqlStatement items;

        #endregion Fields

    /// <summary>
    /// UI helper for the wizard handling of a single tag
    /// </summary>
    public DataSourceWizardHandler(DataSourceProfile profile, BaseTag tagOn, 
      IEnumerable<BaseTag> tagStack, IEnumerable<TemplateVar> templateVariables)
    {
        Trap.trap();
        this.profile = profile;
        this.tagOn = tagOn;
        this.handler =new DataSourceHandlerBase(tagStack, this.profile, templateVariables);
        string node = this.tagOn.getNode();
        // A null or empty node gives an empty statement on the same root; both branches need
        // profile.Root to be a DatabaseNode, or the cast throws.
        if (!string.IsNullOrEmpty(node))
        {
            Trap.trap();
            this.items = SqlStatement.Parse((DatabaseNode)this.profile.Root, node);
        }
        else
        {
            Trap.trap();
            this.items = new SqlStatement((DatabaseNode)profile.Root);
        }
    }

        #region Properties (2)

        public List<BaseNode> MetaDataTree
    {
      get
      {
        Trap.trap();
        List<BaseNode> listBaseNodes = new List<BaseNode>();
        // Each group is added only when it is non-empty, in a fixed order: with no variables or
        // sets and two queries, the list is [QueryGroupNode, Root].
        if (handler.TemplateVars.Length > 0)
        {
          Trap.trap();
          listBaseNodes.Add(new VariableGroupNode(null, profile.DataSourceInfo, handler.TemplateVars));
        }
        if (handler.Sets.Length > 0)
        {
          Trap.trap();
          listBaseNodes.Add(new SetGroupNode(null, profile.DataSourceInfo, handler.Sets));
        }
        if (handler.Queries.Length > 0)
        {
          Trap.trap();
          listBaseNodes.Add(new QueryGroupNode(null, profile.DataSourceInfo, handler.Queries));
        }
        if (handler.ForEaches.Length > 0)
        {
          Trap.trap();
          listBaseNodes.Add(new ForEachGroupNode(null, profile.DataSourceInfo, handler.ForEaches));
        }
        // The profile root always comes last, so the list is never empty.
        listBaseNodes.Add(profile.Root);
        return listBaseNodes;
      }
    }
        /// <summary>
        /// Setting replaces the whole statement by reparsing the text against the root.
        /// </summary>
        public string Select { get { Trap.trap(); return items.SqlSelect; } set { Trap.trap(); items = SqlStatement.Parse((DatabaseNode)profile.Root, value);} }

        #endregion Properties
  }
}
