/*
 * Builds the text of an exec call for a stored procedure. Each parameter's value comes from a
 * DataTable the user filled in. Parameters are written in procedure order as optional "name = "
 * plus a type prefix and a quoted value. Input values are looked up by parameter name, or by a
 * generated positional name. Output and return parameters appear as 'OUT' or 'RETURN' only when
 * the vendor's SelectParams flags allow them. GenerateStoredProcedure resets the instance fields
 * the helpers share, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ElraNo.net.obteren.arrow.datasource.ado;
using net.obteren.utils.ado;

namespace AutoTagCore.net.obteren.autotag.datasource.ado
{
    /// <summary>
    /// Generates SQL or stored procedure based on the supplied values
    /// </summary>
    public class SqlGenerator
    {
        /// <summary>
        /// Supplies the vendor, whose name quoting and SelectParams flags shape the output.
        /// </summary>
        readonly AdoDataSourceInfo datasource;
        DataTable uiData;
        StringBuilder sqlOutput;
        /// <summary>
        /// Counts input and input-output parameters seen so far in the current call, named ones
        /// included, to build positional names.
        /// </summary>
        int inputParamNumberOn;

        /// <summary>
        /// Create a new instance of <see cref="SqlGenerator"/>
        /// </summary>
        /// <param name="adoDatasource"></param>
        public SqlGenerator(AdoDataSourceInfo adoDatasource)
        {
            datasource = adoDatasource;
        }

        /// <summary>
        /// Generates a SQL statement using the supplied values
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <param name="storedProcUiData"></param>
        /// <returns></returns>
        public string GenerateStoredProcedure(WrStoredProcedure storedProcedure, DataTable storedProcUiData)
        {
            // uiData must have a primary key holding the parameter names, since Rows.Find looks
            // rows up by it.
            uiData = storedProcUiData;
            sqlOutput = new StringBuilder("exec ");
            sqlOutput.Append(datasource.Vendor.SafeTableName(storedProcedure.FullName)).Append(' ');
            inputParamNumberOn = 0;
            foreach (var paramOn in storedProcedure.Parameters)
            {
                string namedParam;
            

                if (!String.IsNullOrEmpty(paramOn.Name))
                    namedParam = String.Format("{0} = ", paramOn.Name);
                else
                {
                    namedParam = "";
                }
                
                string v = "";
                // InputOutput parameters count as inputs and get a value. Parameters of any
                // direction not handled here produce an empty string and are left out.
                if (IsInputParameter(paramOn))
                    v = GenerateInputParameter(paramOn, namedParam);
                else if (IsOutputParameter(paramOn))
                    v = GenerateOutputParameter(paramOn, namedParam);
                else if (IsReturnParameter(paramOn))
                    v = GenerateReturnParameter(paramOn, namedParam);

                if (!String.IsNullOrEmpty(v))
                    sqlOutput.Append(v);
            }
            // Drops the separator after the last parameter, so "exec p @a = X'1', " becomes "exec
            // p @a = X'1'". With no parameters, Trim removes the trailing space after the name.
            if (sqlOutput.ToString().EndsWith(", "))
                sqlOutput.Remove(sqlOutput.Length - 2, 2);

            return sqlOutput.ToString().Trim();
        }

        private static bool IsInputParameter(WrProcParam paramOn)
        {
            return paramOn.Direction == ParameterDirection.Input ||
                paramOn.Direction == ParameterDirection.InputOutput;                
        }

        private bool IsOutputParameter(WrProcParam paramOn)
        {
            return paramOn.Direction == ParameterDirection.Output && 
                (datasource.Vendor.SelectParams & SqlBuilder.PARAM_HANDLING.ADD_OUT) != 0;
        }

        private bool IsReturnParameter(WrProcParam paramOn)
        {
            return paramOn.Direction == ParameterDirection.ReturnValue && 
                (datasource.Vendor.SelectParams & SqlBuilder.PARAM_HANDLING.ADD_RETURN) != 0;
        }

        private string GenerateInputParameter(WrProcParam paramOn, string paramPart)
        {
            inputParamNumberOn ++; 
            // Counting every input makes an unnamed parameter's key reflect its input position;
            // after one named input, an unnamed one is looked up as "Parameter2".
            var paramName = String.IsNullOrEmpty(paramOn.Name) ? "Parameter" + inputParamNumberOn : paramOn.Name;
            var row = uiData.Rows.Find(paramName);
            // An input with no matching row is left out of the call entirely rather than given an
            // empty value.
            if (row == null)
                return "";
            // Doubling single quotes keeps the value inside its literal, for example O'Brien
            // becomes 'O''Brien'. A DBNull cell turns into an empty literal.
            var value = row["Value"].ToString().Replace("'", "''");
            string v = String.Format("{0}{1}'{2}', ", paramPart, StoredProcNode.DbTypeToChar(paramOn.DbType), value);
            return v;
        }

        private string GenerateOutputParameter(WrProcParam paramOn, string paramPart)
        {
            // Output parameters carry the fixed literal 'OUT' after their type prefix instead of a
            // user value.
            string v = String.Format("{0}{1}'OUT', ", paramPart, StoredProcNode.DbTypeToChar(paramOn.DbType));
            return v;
        }

        private string GenerateReturnParameter(WrProcParam paramOn, string paramPart)
        {
            // Return parameters carry the fixed literal 'RETURN' after their type prefix.
            string v = String.Format("{0}{1}'RETURN', ", paramPart, StoredProcNode.DbTypeToChar(paramOn.DbType));
            return v;
        }
    }
}
