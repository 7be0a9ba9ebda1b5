/*
 * Holds one TopoLink error message and the lines that followed it, and can rebuild them as text.
 */
using System.Linq;

namespace TopolinkWrapper.Output
{
    public class TopolinkError
    {
        public string Message { get; set; }

        public string[] Content { get; set; }

        public string ToText()
        {
            // A null Content makes string.Join throw.
            return "ERROR: " + Message + " \n" + string.Join("\n", Content);
        }
    }
}
