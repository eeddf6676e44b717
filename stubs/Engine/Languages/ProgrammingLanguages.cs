// Stand-in for the reporting engine's lexers of programming languages, as this library calls them.
namespace Obteren.Core.Data.parser.languages.programminglangs.csharp
{
    /// <summary>The C# language, for the code written for a template.</summary>
    public partial class CSharpLanguage : Obteren.Core.Data.parser.IQueryLanguage { }
}

namespace Obteren.Core.Data.parser.languages.programminglangs.java
{
    /// <summary>The Java language, for the code written for a template.</summary>
    public partial class JavaLanguage : Obteren.Core.Data.parser.IQueryLanguage { }
}

namespace Obteren.Core.Data.parser.languages.programminglangs.vbscript
{
    /// <summary>The Visual Basic language, for the code written for a template.</summary>
    public partial class VbScriptLanguage : Obteren.Core.Data.parser.IQueryLanguage { }
}

namespace Obteren.Core.Data.parser.languages.programminglangs.python
{
    /// <summary>The Python language, for the code written for a template.</summary>
    public partial class PythonLanguage : Obteren.Core.Data.parser.IQueryLanguage { }
}

namespace Obteren.Core.Data.parser.languages.programminglangs.php
{
    /// <summary>The PHP language, for the code written for a template.</summary>
    public partial class PhpLanguage : Obteren.Core.Data.parser.IQueryLanguage { }
}

namespace Obteren.Core.Data.parser.languages.programminglangs.ruby
{
    /// <summary>The Ruby language, for the code written for a template.</summary>
    public partial class RubyLanguage : Obteren.Core.Data.parser.IQueryLanguage { }
}

namespace Obteren.Core.Data.parser.languages.programminglangs.typescript
{
    /// <summary>The TypeScript language, for the code written for a template.</summary>
    public partial class TypeScriptLanguage : Obteren.Core.Data.parser.IQueryLanguage { }
}
