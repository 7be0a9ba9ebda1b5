/*
 * Describes one cross-linking experiment: its name, the reagent used and the cross-links observed,
 * which InputPackage collects for a run.
 */
using System;
using System.Collections.Generic;

namespace TopolinkWrapper
{
    [Serializable]
    public class XLExperiment
    {
        ReagentCrossLinker reagent;
        public string Name { get; set; }
        public List<ObservedCrossLink> ObservedCrossLinks { get; set; }
        public ReagentCrossLinker Reagent
        {
            get
            {
                // A missing reagent is replaced on read by an empty ReagentCrossLinker with no
                // name and no link types.
                return reagent != null ? reagent : (reagent = new ReagentCrossLinker());
            }
            set
            {
                reagent = value;
            }
        }
        /// <summary>
        /// This constructor starts with an empty link list. The private parameterless one leaves
        /// ObservedCrossLinks null.
        /// </summary>
        public XLExperiment(string name) 
        {
            this.Name = name;
            ObservedCrossLinks = new List<ObservedCrossLink>();
        }

        private XLExperiment() { }

    }
}
