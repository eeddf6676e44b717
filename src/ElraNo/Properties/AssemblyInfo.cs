using System.Reflection;

// The version is written into the metadata saved with a template (OptionsServer.AssmVersion) and read back as the
// format version: 5 and later is the current format.
[assembly: AssemblyVersion(net.obteren.VersionNumbers.VERSION_STR)]
