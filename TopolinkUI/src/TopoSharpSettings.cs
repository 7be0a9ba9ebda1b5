/*
 * Keeps the application's Topolink and PyMol paths in one lazily created shared instance. The
 * Topolink path is worked out from where the assembly is located, while the PyMol path is read
 * from and saved to the application's user settings.
 */
using Newtonsoft.Json;

namespace TopolinkUI
{
    public class TopoSharpSettings
    {
        private static TopoSharpSettings instance;
        public static TopoSharpSettings Instance
        {
            // The first read builds the settings. After that, the same object is returned unless
            // the setter replaces it.
            get => instance ?? (instance = GetInitialSettings());
            set => instance = value;
        }

        public string TopolinkPath { get; set; }
        public string PyMolPath { get; set; }

        private static TopoSharpSettings GetInitialSettings()
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Goes up two directory levels from the assembly file, so an assembly at X\bin\app.exe
            // gives X\Executable\topolink.exe.
            string topolinkPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(assembly.Location)), @"Executable\topolink.exe");
            return new TopoSharpSettings
            {
                PyMolPath = TopolinkUI.Properties.Settings.Default.PyMolPath,
                TopolinkPath = topolinkPath
            };
        }

        internal string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        internal void SaveSettings()
        {
            // Only PyMolPath is saved. TopolinkPath is worked out again each time the settings are
            // first created.
            TopolinkUI.Properties.Settings.Default.PyMolPath = this.PyMolPath;
            TopolinkUI.Properties.Settings.Default.Save();
        }
    }
}
