using System.Globalization;
using System.IO;

namespace Topolink.Tests
{
    /// <summary>Temporary folders and a small PDB structure for the tests.</summary>
    internal static class TestFiles
    {
        internal static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "topolink-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }

        private static string Atom(int serial, string name, string res, string chain, int number, double x, double y, double z) =>
            string.Format(CultureInfo.InvariantCulture, "ATOM  {0,5} {1,-4} {2} {3}{4,4}    {5,8:F3}{6,8:F3}{7,8:F3}  1.00  0.00",
                serial, name, res, chain, number, x, y, z);

        /// <summary>
        /// Writes four residues: LYS A 6 (CA, CB at 1,0,0), GLU A 9 (CB at 6,0,0), LYS B 20 (CB at
        /// 1,20,0) and ASP B 25 (CB at 4,4,0), then a second model that must not be read.
        /// </summary>
        internal static FileInfo WritePdb(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllLines(path, new[]
            {
                Atom(1, "CA", "LYS", "A", 6, 0, 0, 0),
                Atom(2, "CB", "LYS", "A", 6, 1, 0, 0),
                Atom(3, "CB", "GLU", "A", 9, 6, 0, 0),
                Atom(4, "CB", "LYS", "B", 20, 1, 20, 0),
                Atom(5, "CB", "ASP", "B", 25, 4, 4, 0),
                "ENDMDL",
                Atom(6, "CB", "GLU", "A", 30, 2, 0, 0),
                "END"
            });
            return new FileInfo(path);
        }
    }
}
