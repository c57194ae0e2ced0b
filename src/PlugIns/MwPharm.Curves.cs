/*
 * Part of the MwPharm plug-in: helpers of the Simulation screen.
 */
using System.IO;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        /// <summary>Deletes the empty (0 byte) curve data files in the Curves folder.</summary>
        private void DeleteInitialCurve()
        {
            string curves = Path.Combine(DocPath, "Curves");
            if (!Directory.Exists(curves)) return;
            foreach (string file in Directory.GetFiles(curves))
                if (new FileInfo(file).Length == 0) File.Delete(file);
        }
    }
}
