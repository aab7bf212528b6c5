// Stand-in for the DllExport package's attribute, which no registry here serves. The real package also
// rewrites the built DLL so that the Arma 3 server can call the marked functions natively; that step is not done here.
namespace System.Runtime.InteropServices
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DllExportAttribute : Attribute
    {
        /// <summary>
        /// The function name is discarded here; the real attribute keeps it as the export name.
        /// </summary>
        public DllExportAttribute(string function)
        {
        }

        public CallingConvention CallingConvention { get; set; }
    }
}
