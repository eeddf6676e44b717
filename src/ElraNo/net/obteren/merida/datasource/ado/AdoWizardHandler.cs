/*
 * Wizard handler for ADO datasources that adds nothing of its own; its behaviour is entirely that
 * of DataSourceWizardHandler.
 */
using System.Collections.Generic;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.merida.datasource;

namespace ElraNo.net.obteren.merida.datasource.ado
{
  /// <summary>
  /// UI helper for the wizard handling of a single tag
  /// </summary>
  public class AdoWizardHandler : DataSourceWizardHandler
  {
    /// <summary>
    /// Passes all four arguments unchanged to the base constructor.
    /// </summary>
    public AdoWizardHandler(DataSourceProfile profile, BaseTag tagOn, 
      IEnumerable<BaseTag> tagStack, IEnumerable<TemplateVar> templateVariables)
      : base(profile, tagOn, tagStack, templateVariables)
    {
    }

  }
}
