/*
 * Looks up localised strings by key in the AppResource resources embedded in this assembly.
 */
using System.Resources;

namespace ZalteLin.Utility
{
    public static class CultureResource
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager("ZalteLin.Resources.AppResource", typeof(CultureResource).Assembly);

        public static string GetString(string key)
        {
            // The current UI culture picks the text; an unknown key gives null.
            return ResourceManager.GetString(key);
        }
    }
}
