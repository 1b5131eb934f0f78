/*
 * Builds the paths of the two license files, lanvaria.lic and the older-named lanvaria.key, inside
 * the application's work directory.
 */
using System.IO;

namespace lanvaria.Service.KMLicense
{
    /// <summary>
    /// Summary description for KMStatic.
    /// </summary>
    public class KMStatic
    {
        private KMStatic() { }

        public static string GetLicFilePath(){
            return Path.Combine(Objects.LanvariaApp.WorkDirectory, "lanvaria.lic");
        }

        public static string GetLicFilePathOld(){
            return Path.Combine(Objects.LanvariaApp.WorkDirectory, "lanvaria.key");
        }
    }
}
