/*
 * Reads and writes the target path of a shell link file through a CShellLink COM object, using its
 * IShellLinkW and IPersistFile interfaces. Each method creates its own link object and releases it
 * in a finally block, so exceptions from Load, GetPath, SetPath or Save reach the caller only
 * after that release.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.InteropServices.ComTypes;

namespace Ellemex.Framework.Picker.DataModel
{
    static class LinkFileHelper
    {
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static string GetLinkedPath(string lnkFileName)
        {
            Trace.Assert(lnkFileName != null);
            if (lnkFileName == null)
                return null;
            string result = null;
            CShellLink link = new CShellLink();

            if (link != null)
            {
                try
                {
                    IShellLinkW shellLinkW = link as IShellLinkW;
                    if (shellLinkW != null)
                    {
                        var persistFile = shellLinkW as IPersistFile;
                        if (persistFile != null)
                        {
                            persistFile.Load(lnkFileName, NativeMethods.STGM_READ);
                            StringBuilder pathBuilder = new StringBuilder();
                            // Setting Length to 2048 gives GetPath a buffer of that many
                            // characters, and the same number is passed as its size.
                            pathBuilder.Length = 2048;

                            _WIN32_FIND_DATAW findData = new _WIN32_FIND_DATAW();
                            shellLinkW.GetPath(pathBuilder, pathBuilder.Length, ref findData, NativeMethods.SLGP_UNCPRIORITY);
                            result = pathBuilder.ToString();
                        }
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(link);
                }
            }

            return result;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static bool SaveLinkedPath(string linkFileName, string linkedPath)
        {
            bool result = false;
            CShellLink link = new CShellLink();

            if (link != null)
            {
                try
                {
                    IShellLinkW shellLinkW = link as IShellLinkW;
                    if (shellLinkW != null)
                    {
                        shellLinkW.SetPath(linkedPath);
                        var persistFile = shellLinkW as IPersistFile;
                        if (persistFile != null)
                        {
                            persistFile.Save(linkFileName, true);
                            result = true;
                        }
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(link);
                }
            }
            return result;
        }
    }
}
