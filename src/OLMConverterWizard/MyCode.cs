/*
 * Maps numeric ids to the wizard's fixed strings: file and folder names, messages shown to the
 * user, a program used to open paths and the update page address. Decode looks an id up. Several
 * entries are built from the platform's directory separator when the class initializes, so the
 * same id gives different text on Windows and elsewhere.
 */
namespace OLMConverter
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>The wizard's string table.</summary>
    public static class MyCode
    {
        /// <summary>
        /// This is a backslash on Windows and a slash elsewhere, so id 11402, for example, gives
        /// "\new" on Windows and "/new" on Linux.
        /// </summary>
        static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            { 2087, "https://www.example.com/olmyahoowizard/update" }, // the update page (placeholder)
            { 2162, "..." },
            { 9602, "/" },
            { 11349, "OLMYahooWizard" },
            { 11378, Sep },
            { 11402, Sep + "new" },
            { 11427, Sep + "cur" },
            { 11444, Sep + "tmp" },
            { 11463, "tmp" },
            { 11474, "new" },
            { 11491, "Unread" },
            { 11516, "cur" },
            { 11533, Sep },
            { 11601, "Root" },
            { 11610, "com.microsoft.__Attachments" },
            { 12062, Sep + "Email_" },
            { 12077, ".xml" },
            { 12086, ".eml" },
            { 12095, "An upload is in progress. Press Cancel and wait until it stops before you close the wizard." },
            { 12271, "Do you want to exit?" },
            { 12312, "olmyahoowizard" },
            { 12341, Path.DirectorySeparatorChar == '\\' ? @"C:\Windows\explorer.exe" : "/usr/bin/xdg-open" },
            { 12366, " is being read..." },
            { 12411, "*.*" },
            { 12418, ".olm" },
        };

        /// <summary>
        /// An id that is not in the table throws KeyNotFoundException; there is no default text.
        /// </summary>
        public static string Decode(int id)
        {
            return Strings[id];
        }
    }
}
