/*
 * Abstract base for generators that return C# or Java source text for one data source. Subclasses
 * must supply the main generation for each language and may override the closing-code and comment
 * helpers, whose defaults are shown here. The constructor stores the data source details for
 * subclasses to read.
 */
using System;
using ElraNo.net.obteren.arrow.datasource;

namespace ElraNo.net.obteren.arrow.generatecode.old
{
// ReSharper disable InconsistentNaming
    /// <summary>
    /// base class for Data Source Generators
    /// </summary>
    public abstract class DatasourceCodeGenerator
    {
        /// <summary>
        /// If true, generate restful service
        /// </summary>
        public bool IsRestFul { get; set; }


        /// <summary>
        /// main code generator
        /// </summary>
        public BaseCodeGenerator MainCodeGenerator { get; set; }


        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        protected IDataSourceInfo Info;

        protected DatasourceCodeGenerator(IDataSourceInfo Info)
        {
            this.Info = Info;
        }

        /// <summary>
        /// Generate data source code for C#
        /// </summary>
        public abstract string CSharpGenerate(string name);

        /// <summary>
        /// Returns an empty string unless a subclass overrides it.
        /// </summary>
        public virtual string CSharpGenerateEnd(string name)
        {
            return "";
        }

        /// <summary>
        /// Generate data source code for java
        /// </summary>
        public abstract string JavaGenerate(string name);

        public virtual string JavaGenerateEnd(string name)
        {
            return "";
        }

        public virtual string MakeComment(string comment)
        {
            // For "x" this returns a line break, "//x" and a line break, with no space after the
            // slashes. A line break inside the comment would leave the text after it outside the
            // comment.
            return Environment.NewLine + "//" + comment + Environment.NewLine;
        }
    }
    // ReSharper restore InconsistentNaming
}
