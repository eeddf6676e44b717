namespace net.obteren
{
	/// <summary>
	/// Provide version numbers for .Net builds (since System.Reflections doesn't work in a p/invoke DLL).
	/// </summary>
	internal static class VersionNumbers
    {
        /// <summary>
        /// Our current version - of .Net IKVM - arrow (though not pod).
        /// </summary>
        public const string VERSION_STR = "15.1.69.0";
        /// <summary>
        /// Our current version - of .Net IKVM - arrow (though not pod).
        /// </summary>
        public const string ARROW_VERSION_STR = "15.1.69.0";
        /// <summary>
        /// version expected for any pod licenses.
        /// </summary>
        public const string ARROW_MAJOR_VERSION_STR = "15.0.0.0";
    }
}
