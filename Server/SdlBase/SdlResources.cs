using System.Reflection;
using System.Resources;

namespace SdlBase
{
    /// <summary>
    /// The texts that the support window shows, from SdlResources.resx.
    /// </summary>
    public static class SdlResources
    {
        private static readonly ResourceManager mResources = new ResourceManager("SdlBase.SdlResources", Assembly.GetExecutingAssembly());

        /// <summary>
        /// The text stored under pName.
        /// </summary>
        public static string getValue(string pName)
        {
            return mResources.GetString(pName);
        }
    }
}
