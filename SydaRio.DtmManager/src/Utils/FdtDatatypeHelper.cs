using System;
using System.Text;
using System.Text.RegularExpressions;
using Fdt;
using Fdt.Frame.Storage;
using System.Globalization;

namespace SydaRio.DtmManager.Utils
{
    /// <summary>
    /// Gets and performs modifications on FDT Datatypes.
    /// </summary>
    internal static class FdtDatatypeHelper
    {
        /// <summary>
        /// This field relies on the constant declared below; a const is inlined at compile time, so
        /// the declaration order does not matter.
        /// </summary>
        private static readonly byte[] Fdt20AssemblyVersionBin = Encoding.ASCII.GetBytes(Fdt20AssemblyVersionString);
        private const string Fdt20AssemblyVersionString = "1.0.0.0";
        private static readonly Regex Fdt2xAssemblyVersionRegex = new Regex(@"(?<=Fdt.Datatypes, Version=)\d+\.\d+\.\d+\.\d+(?=,)");

        /// <summary>
        /// Returns the list if it is not <c>null</c> and not empty, else
        /// <c>null</c>
        /// </summary>
        /// <typeparam name="T">Type of list element.</typeparam>
        /// <param name="fdtList">List which must be checked</param>
        /// <returns>list</returns>
        public static FdtList<T> GetValidList<T>(FdtList<T> fdtList) where T : FdtDatatype<T>
        {
            // An empty list is treated like null so callers can test a single condition.
            if (fdtList == null || fdtList.Count <= 0)
            {
                return null;
            }

            return fdtList;
        }

        /// <summary>
        /// Returns the assembly qualified name of the specified type.
        /// </summary>
        /// <param name="t">The type whose AssemblyQualifiedName is retrieved.</param>
        /// <returns>The assembly qualified name with the FDT 2.0 version number.</returns>
        /// <remarks>
        /// The method ensures that for FDT 2.0 dlls always the FDT 2.0 version number is replaced into the string.
        /// It is impossible to reference directly against Fdt.Datatypes 2.0 dll as there is no way to provide info in one dll
        /// for both FDT.1.4 and FDT.2.0
        /// </remarks>
        public static string GetFdtAssemblyQualifiedName(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }

            return FixFdtAssemblyNameToFdt20(t.AssemblyQualifiedName);
        }

        /// <summary>
        /// Fixes the FDT assembly name to FDT 2.0.
        /// </summary>
        /// <param name="buffer">Buffer to be fixed.</param>
        public static void FixFdtAssemblyNameToFdt20(byte[] buffer)
        {
            string bufferString = Encoding.ASCII.GetString(buffer);

            // The buffer is read as ASCII only to locate the version; the matched index is the
            // same as the byte offset, since ASCII uses one byte per character.
            foreach (Match match in Fdt2xAssemblyVersionRegex.Matches(bufferString))
            {
                ReplaceVersion(buffer, match.Index);
            }
        }

        private static void ReplaceVersion(byte[] buffer, int index)
        {
            Array.Copy(Fdt20AssemblyVersionBin, 0, buffer, index, Fdt20AssemblyVersionBin.Length);
        }

        /// <summary>
        /// Fixes the FDT assembly name to FDT 2.0.
        /// </summary>
        /// <param name="name">Name to be fixed.</param>
        /// <returns>Fixed name.</returns>
        public static string FixFdtAssemblyNameToFdt20(string name)
        {
            if (name != null)
            {
                // Every occurrence is replaced, including the assembly names of generic arguments
                // inside the string.
                return Fdt2xAssemblyVersionRegex.Replace(name, Fdt20AssemblyVersionString);
            }

            return null;
        }

        /// <summary>
        /// Checks resp. makes an input string a well-formed uri string.
        /// </summary>
        /// <param name="uri">The input string to be checked</param>
        /// <returns>A well-formed uri string</returns>
        public static string MakeWellFormedUri(string uri)
        {
            try
            {
                // A string that is already a well-formed absolute URI is returned unchanged.
                if (System.Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                {
                    return uri;
                }

                string scheme = null;
                int pos = uri.IndexOf(System.Uri.SchemeDelimiter, StringComparison.InvariantCulture);
                if (pos > -1)
                {
                    scheme = uri.Substring(0, pos);
                }

                // Without a scheme the input is treated as a file path; a relative path is
                // resolved against the application base directory.
                if (string.IsNullOrEmpty(scheme))
                {
                    // no scheme specified, so the input string probably indicates a local file path.
                    // try to resolve the path to make an absolute uri
                    if (!System.IO.Path.IsPathRooted(uri))
                    {
                        uri = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, uri);
                    }

                    var local = new System.Uri(uri); // use Uri class to format uri better
                    uri = local.AbsoluteUri;
                }
                else
                {
                    // Backslashes become forward slashes before escaping so that Windows-style
                    // paths form valid URI path segments.
                    uri = uri.Replace('\\', '/');
                    uri = System.Uri.EscapeUriString(uri);

                    if (string.Compare(scheme, System.Uri.UriSchemeFile, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // file url needs to handled seperately, 
                        // so that additional three '/' characters will be added
                        // then, a relative url of the form file:///tmp/hello.txt is considered to be well-formed
                        // i.e. no need for Uri.MakeAbsolute() with a base Uri

                        string rest = uri.Substring((scheme + System.Uri.SchemeDelimiter).Length);
                        if (!rest.StartsWith("/"))
                        {
                            // add another '/'
                            uri = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", scheme, System.Uri.SchemeDelimiter, @"/", rest);
                        }
                    }
                }

                if (System.Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                {
                    return uri;
                }
            }
            catch
            {
            }

            // Any exception above, including one caused by a null input, ends up here as an
            // ArgumentException.
            throw new ArgumentException("The input string cannot be converted to a valid absolute uri.", "uri");
        }
    }
}
