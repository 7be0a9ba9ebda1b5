/*
 * Holds one experiment's statistics block as raw text tokens. The first six fields are always set
 * by the parser. ObservedLinks through UserLogLikelihood are set only when the block had at least
 * sixteen values, and otherwise stay null.
 */
namespace TopolinkWrapper.Output
{
    public class OutputStatistics
    {
        public string ExperimentName { get; set; }
        public string TypeReactiveAP { get; set; }
        public string ObservedReactiveAP { get; set; }
        public string ObservedReactiveAPReachY { get; set; }
        public string ObservedReactiveAPReachN { get; set; }
        public string MissingLinks { get; set; }
        public string ObservedLinks { get; set; }
        public string ObservedLinksStructureY { get; set; }
        public string ObservedLinksStructureN { get; set; }
        public string ScoreSum { get; set; }
        public string XLSensitivity { get; set; }
        public string FalseAssignment { get; set; }
        public string ExperimentalLikelihood { get; set; }
        public string ExperimentalLogLikelihood { get; set; }
        public string UserLikelihood { get; set; }
        public string UserLogLikelihood { get; set; }

    }
}
