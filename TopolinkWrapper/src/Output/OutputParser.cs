using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TopolinkWrapper.Output
{
    /// <summary>
    /// Turns TopoLink's output text into an OutputPackage. It splits the text on '\n' into a queue
    /// and dequeues lines one by one, sending each to a handler for error blocks, the "RESULTS:"
    /// statistics section, "LINK:" lines or the "FINAL RESULTS:" section. Handlers consume further
    /// lines from the same queue, so the section order matters. ParseStatistics stops just before
    /// the "FINAL RESULTS:" line and leaves it for the main loop, and ParseFinalResults reads to
    /// the end of the text. The thread-static buffer collects the statistics and final-results
    /// lines as they are consumed.
    /// </summary>
    public static class OutputParser
    {
        /// <summary>
        /// Splits a line into whitespace-separated tokens, and any trailing '\r' left by the '\n'
        /// split is dropped with the whitespace.
        /// </summary>
        private static Regex nonWhiteSpacePattern = new Regex(@"\S+");

        // One buffer a thread, so that outputs parsed at the same time keep their own statistics text.
        [ThreadStatic]
        private static string statisticsFullText = null;

        /// <summary>
        /// Reads the whole file into memory and parses it in one pass. File and parse errors
        /// propagate to the caller.
        /// </summary>
        public static OutputPackage ParseFromFile(string path)
        {
            try
            {
                string rawText = File.ReadAllText(path);
                return Parse(rawText);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static OutputPackage Parse(string output)
        {
            var package = new OutputPackage
            {
                FullText = output
            };
            // The buffer is thread-static and outlives each call, so it must be reset here or an
            // earlier parse on the same thread would leak into this package.
            statisticsFullText = null;

            Queue<string> lines = new Queue<string>(output.Split('\n'));
            string line = null;

            while (lines.Count != 0)
            {
                switch (line = lines.Dequeue())
                {

                    // Cases are tried in order and the first match wins. "RESULTS:" must equal the
                    // trimmed line, so "FINAL RESULTS:" never takes that branch. "LINK:" and
                    // "FINAL RESULTS:" match anywhere in the line.
                    case string a when line.Trim().StartsWith("ERROR:"):
                        package.Errors.Insert(package.Errors.Count, ParseError(a, lines, package.Errors));
                        break;
                    case string a when line.Trim().Equals("RESULTS:"):
                        // Starts the buffer with the header line, replacing anything collected
                        // earlier in this parse.
                        statisticsFullText = line + "\n";
                        package.Statistics = ParseStatistics(lines);
                        break;
                    case string a when line.Contains("LINK:"):
                        package.CrossLinks.Add(ParseCrossLink(a.Substring(a.IndexOf(":") + 1)));
                        break;
                    case string a when line.Contains("FINAL RESULTS:"):
                        // If no "RESULTS:" section came first, the buffer is still null. C#
                        // concatenation treats null as empty, so the text then starts with "\n".
                        statisticsFullText = statisticsFullText + "\n" + line;
                        package.FinalResults = ParseFinalResults(lines);
                        break;
                    default:
                        break;
                }
            }
            package.StatisticsAsText = statisticsFullText;
            return package;
        }

        // An error line that follows directly is parsed into errors too; each error is inserted at
        // the count taken before it was parsed, so that the errors keep the order of the output.
        private static TopolinkError ParseError(string l, Queue<string> queue, List<TopolinkError> errors)
        {
            List<string> content = new List<string>();
            // Reading stops at the first blank line. A directly following line that starts with
            // "ERROR: " is parsed recursively, while any other line becomes content. The nested
            // check is not trimmed, unlike the check in Parse.
            string message = l.Trim().Replace("ERROR: ", "");
            while (queue.Count != 0)
            {
                l = queue.Dequeue();
                if (string.IsNullOrWhiteSpace(l))
                    break;
                else if (l.StartsWith("ERROR: "))
                {
                    errors.Insert(errors.Count, ParseError(l, queue, errors));
                    break;
                }
                else
                    content.Add(l);
            }
            return new TopolinkError { Message = message, Content = content.ToArray() };
        }

        /// <summary>
        /// Reads fixed token positions: 0–2 and 4–6 are type, chain and number of each residue, 3
        /// and 7 are the atoms, and 8–12 are distances, observed flag and limits. Tokens 13–14 are
        /// joined with a space into Result. Pairs 15–16 and 17–18 are joined with no space. Token
        /// 19 is split by character, so "XY" gives RA1 "X" and RA2 "Y". Fewer than 21 tokens, or a
        /// non-integer residue number, throws.
        /// </summary>
        private static ObservedCrossLink ParseCrossLink(string line)
        {
            MatchCollection matches = nonWhiteSpacePattern.Matches(line);

            return new ObservedCrossLink()
            {
                Residue1 = new Residue
                {
                    ResType = matches[0].Value,
                    Chain = matches[1].Value,
                    ResidueNumber = int.Parse(matches[2].Value)
                },
                Residue2 = new Residue
                {
                    ResType = matches[4].Value,
                    Chain = matches[5].Value,
                    ResidueNumber = int.Parse(matches[6].Value)
                },
                Output = new OutputCrossLink
                {
                    Atom1 = matches[3].Value,
                    Atom2 = matches[7].Value,
                    EuclideanDistance = matches[8].Value,
                    TopoDistance = matches[9].Value,
                    Observed = matches[10].Value,
                    MinimumDistance = matches[11].Value,
                    MaximumDistance = matches[12].Value,
                    Result = matches[13].Value + " " + matches[14].Value,
                    OBSRES = matches[15].Value + matches[16].Value,
                    REACRES = matches[17].Value + matches[18].Value,
                    RA1 = matches[19].Value.ElementAt(0).ToString(),
                    RA2 = matches[19].Value.ElementAt(1).ToString(),
                    AA = matches[20].Value
                }
            };
        }


        /// <summary>
        /// The loop peeks so that the "FINAL RESULTS:" line stays in the queue for Parse. Every
        /// consumed line is appended to the statistics text. Tokens come from the text after the
        /// first colon, or from the whole line if there is no colon.
        /// </summary>
        private static List<OutputStatistics> ParseStatistics(Queue<string> queue)
        {
            var statistics = new List<OutputStatistics>();
            List<string> temp = null;
            string current = null;
            while (queue.Count != 0 && !queue.Peek().Contains("FINAL RESULTS:"))
            {
                current = queue.Dequeue();
                statisticsFullText = statisticsFullText + "\n" + current;
                MatchCollection m = nonWhiteSpacePattern.Matches(current.Substring(current.IndexOf(":") + 1));

                // An "Experiment:" line starts a new value list holding the name. Any other line
                // containing a digit adds its first token, and a "-----" line emits a record from
                // the values collected so far.
                if (current.Contains("Experiment:"))
                    temp = new List<string> { m[0].Value };
                else if (current.Any(char.IsDigit))
                    temp.Add(m[0].Value);
                else if (current.Contains("-----"))
                {
                    if (temp != null)
                    {
                        // With 16 or more values, all sixteen fields are filled. Otherwise only
                        // the first six are used, so a block with fewer than six values throws.
                        if (temp.Count >= 16)
                        {
                            statistics.Add(new OutputStatistics
                            {
                                ExperimentName = temp[0],
                                TypeReactiveAP = temp[1],
                                ObservedReactiveAP = temp[2],
                                ObservedReactiveAPReachY = temp[3],
                                ObservedReactiveAPReachN = temp[4],
                                MissingLinks = temp[5],
                                ObservedLinks = temp[6],
                                ObservedLinksStructureY = temp[7],
                                ObservedLinksStructureN = temp[8],
                                ScoreSum = temp[9],
                                XLSensitivity = temp[10],
                                FalseAssignment = temp[11],
                                ExperimentalLikelihood = temp[12],
                                ExperimentalLogLikelihood = temp[13],
                                UserLikelihood = temp[14],
                                UserLogLikelihood = temp[15],
                            });
                        }
                        else
                        {
                            statistics.Add(new OutputStatistics
                            {
                                ExperimentName = temp[0],
                                TypeReactiveAP = temp[1],
                                ObservedReactiveAP = temp[2],
                                ObservedReactiveAPReachY = temp[3],
                                ObservedReactiveAPReachN = temp[4],
                                MissingLinks = temp[5]
                            });
                        }
                    }
                }
            }

            return statistics;
        }

        /// <summary>
        /// Consumes every remaining line. Each line containing "RESULT" adds its second token. The
        /// section header was already dequeued by Parse, so it is not counted.
        /// </summary>
        private static OutputFinalResults ParseFinalResults(Queue<string> queue)
        {
            var finals = new List<string>();
            string current = null;
            while (queue.Count != 0)
            {
                current = queue.Dequeue();
                statisticsFullText = statisticsFullText + "\n" + current;
                if (current.Contains("RESULT"))
                {

                    MatchCollection matches = nonWhiteSpacePattern.Matches(current);
                    finals.Add(matches[1].Value);
                }
            }

            OutputFinalResults outputFinal;
            // With more than five values, nine are read, so six to eight values throw. Otherwise
            // four are read, so fewer than four throw. For example, nine lines give Result0 to
            // Result8, and four lines give Result0 to Result3 with the rest left null.
            if (finals.Count() > 5)
                outputFinal = new OutputFinalResults { Result0 = finals[0], Result1 = finals[1], Result2 = finals[2], Result3 = finals[3], Result4 = finals[4], Result5 = finals[5], Result6 = finals[6], Result7 = finals[7], Result8 = finals[8] };
            else
                outputFinal = new OutputFinalResults { Result0 = finals[0], Result1 = finals[1], Result2 = finals[2], Result3 = finals[3] };

            return outputFinal;
        }
    }
}
