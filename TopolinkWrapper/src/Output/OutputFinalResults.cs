/*
 * Holds the values from the "FINAL RESULTS:" section. OutputParser fills either Result0 to Result3
 * or Result0 to Result8, and the fields it does not fill stay null.
 */
namespace TopolinkWrapper.Output
{
    public class OutputFinalResults
    {
        public string Result0 { get; set; }
        public string Result1 { get; set; }
        public string Result2 { get; set; }
        public string Result3 { get; set; }
        public string Result4 { get; set; }
        public string Result5 { get; set; }
        public string Result6 { get; set; }
        public string Result7 { get; set; }
        public string Result8 { get; set; }

    }
}
