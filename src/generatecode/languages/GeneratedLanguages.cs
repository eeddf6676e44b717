/*
 * Keeps a shared registry of the seven supported target languages, together with two constants
 * used across the generators.
 */
using System.Collections.Generic;
using Obteren.Core.Data.parser;
using ElraNo.net.obteren.arrow.generatecode.languages.csharp;
using ElraNo.net.obteren.arrow.generatecode.languages.java;
using ElraNo.net.obteren.arrow.generatecode.languages.php;
using ElraNo.net.obteren.arrow.generatecode.languages.python;
using ElraNo.net.obteren.arrow.generatecode.languages.ruby;
using ElraNo.net.obteren.arrow.generatecode.languages.typescript;
using ElraNo.net.obteren.arrow.generatecode.languages.vb;

namespace ElraNo.net.obteren.arrow.generatecode.languages
{

    public class GeneratedLanguages
    {
        public const string REPORT_DEFAULT_NAME = "MyReport";
        internal const string SemiColon = "%SC%";

        /// <summary>
        /// Built once, when the class is first accessed, and every caller shares these instances.
        /// The Java, VB and Python entries create a new generator each time a factory method is
        /// called.
        /// </summary>
        public static List<IGeneratorLanguage> Languages = new List<IGeneratorLanguage>
        {
            new CSharpGeneratorLanguage(),
            new JavaGeneratorLanguage(),
            new VBGeneratorLanguage(),
            new PythonGeneratorLanguage(),
            new PhpGeneratorLanguage(),
            new RubyGeneratorLanguage(),
            new TypeScriptGeneratorLanguage()
        };
    }
}
