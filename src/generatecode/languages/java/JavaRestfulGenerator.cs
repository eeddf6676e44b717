/*
 * Supplies the REST generator for Java. It passes the language through to JavaCodeGenerator and
 * inherits that class's template, data source and variable output without change.
 */
using org.apache.commons.lang;
using Obteren.Core.Data.parser;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.generatecode.languages.java;
using ElraNo.net.obteren.arrow.generatecode.languages.vb;
using ElraNo.net.obteren.arrow.generatecode.old;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.Properties;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.generatecode.languages.csharp;
using ElraNo.net.obteren.arrow.generatecode.languages.python;

namespace ElraNo.net.obteren.arrow.generatecode.languages.java
{
    class JavaRestfulGenerator : JavaCodeGenerator
    {
        /// <summary>
        /// The language given here is what GetLanguage later returns.
        /// </summary>
        public JavaRestfulGenerator(IGeneratorLanguage language) : base(language)
        {
        }
    }
}
