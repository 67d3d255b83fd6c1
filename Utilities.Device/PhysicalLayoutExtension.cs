/*
 * Turns a physical layout and a map from outputs to uuids into a letter pattern, then checks that
 * pattern against fixed tables of accepted arrangements for each layout. FindLayoutPattern gives
 * each distinct uuid a letter in order of first appearance and marks any other output with X, so
 * the same arrangement of different uuids yields the same text.
 * IsAggregationValidForSeamlessMouseOrMonoDevice builds the pattern from all mapped uuids and
 * looks it up in the table for the layout's shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;

namespace Utilities.Device
{
    public static class PhysicalLayoutExtension
    {
        /// <summary>
        /// Outputs equal to RxDisplayOutputId_Null are skipped and add no letter, so the pattern
        /// can be shorter than the layout's cell count. An output gets a letter only if its uuid is
        /// found, is not blank, and appears in uuids when that list is given; otherwise it adds X.
        /// Example: outputs mapped to u1, nothing, u2 and u1 give "AXBA".
        /// </summary>
        public static string FindLayoutPattern(this PhysicalLayout physicalLayout, IDictionary<RxDisplayOutputId, string> uuidByDisplayOutputId, IList<string> uuids = null)
        {
            string pattern = string.Empty;
            char character = 'A';
            char invisibleChar = 'X';
            Dictionary<string, char> codeByUuid = new Dictionary<string, char>();

            foreach (RxDisplayOutputId displayOutputId in physicalLayout.OrderedOutputs.Where(o => o != RxDisplayOutputId.RxDisplayOutputId_Null).ToList())
            {
                string uuid;
                if (uuidByDisplayOutputId.TryGetValue(displayOutputId, out uuid) && !string.IsNullOrWhiteSpace(uuid) && ((uuids == null) || uuids.Contains(uuid)))
                {
                    // Reuse the code of this uuid or create a new one
                    char newChar;
                    char addCharacter;
                    if (codeByUuid.TryGetValue(uuid, out addCharacter))
                    {
                        newChar = addCharacter;
                    }
                    else
                    {
                        // The post-increment hands out the current letter and then advances, so
                        // the first new uuid gets A, the next B, and so on.
                        newChar = character++;
                        codeByUuid[uuid] = newChar;
                    }

                    pattern += newChar;
                }
                else
                {
                    pattern += invisibleChar;
                }
            }

            // Logged through Log4NetExt, so the line carries this method's name as a prefix.
            Log.Debug(pattern);
            return pattern;
        }

        /// <summary>
        /// Check if a pattern is valid for the device.
        /// </summary>
        /// <param name="uuidByDisplayOutputId">Uuids for the outputs.</param>
        /// <returns>True if the pattern is valid.</returns>
        public static bool IsAggregationValidForSeamlessMouseOrMonoDevice(this PhysicalLayout physicalLayout, Dictionary<RxDisplayOutputId, string> uuidByDisplayOutputId)
        {
            // A null layout counts as invalid.
            if (physicalLayout == null)
            {
                return false;
            }

            // The pattern is built for every layout, even the two-cell ones accepted below without
            // reading it. No uuid filter is passed, so every mapped uuid counts.
            string pattern = physicalLayout.FindLayoutPattern(uuidByDisplayOutputId);
            switch (physicalLayout.Layout)
            {
                case Layout.L1x2:
                case Layout.L2x1:
                    return true;

                case Layout.L3x1:
                    // Only listed patterns pass, so a pattern shortened by null outputs, or made
                    // only of X, fails. A uuid may reappear across an X, as in "AXA", but not
                    // across another uuid, since "ABA" is absent.
                    switch (pattern)
                    {
                        case "AAA":
                        case "AAB":
                        case "AAX":
                        case "ABB":
                        case "ABC":
                        case "ABX":
                        case "AXA":
                        case "AXX":
                        case "XAA":
                        case "XAB":
                        case "XAX":
                        case "XXA":
                            return true;

                        default:
                            return false;
                    }

                case Layout.L2x2:
                    // This table differs from the 4x1 one: it accepts "ABAB", where the first and
                    // third places and the second and fourth share letters, and rejects "AAAB",
                    // which the 4x1 table accepts.
                    switch (pattern)
                    {
                        case "AAAA":
                        case "AAAX":
                        case "AABB":
                        case "AABC":
                        case "AABX":
                        case "AAXA":
                        case "AAXB":
                        case "AAXX":
                        case "ABAB":
                        case "ABAC":
                        case "ABAX":
                        case "ABCB":
                        case "ABCC":
                        case "ABCD":
                        case "ABCX":
                        case "ABXB":
                        case "ABXC":
                        case "ABXX":
                        case "AXAA":
                        case "AXAB":
                        case "AXAX":
                        case "AXBB":
                        case "AXBC":
                        case "AXBX":
                        case "AXXA":
                        case "AXXX":
                        case "XAAA":
                        case "XAAX":
                        case "XABA":
                        case "XABC":
                        case "XAXA":
                        case "XAXB":
                        case "XAXX":
                        case "XXAA":
                        case "XXAB":
                        case "XXAX":
                        case "XXXA":
                            return true;

                        default:
                            return false;
                    }

                case Layout.L4x1:
                    // A single uuid may sit at any place, as in "XXXA" or "AXXX", while "XXXX"
                    // fails.
                    switch (pattern)
                    {
                        case "AAAA":
                        case "AAAB":
                        case "AAAX":
                        case "AABB":
                        case "AABC":
                        case "AABX":
                        case "AAXA":
                        case "AAXX":
                        case "ABBB":
                        case "ABBC":
                        case "ABBX":
                        case "ABCC":
                        case "ABCD":
                        case "ABCX":
                        case "ABXX":
                        case "AXAA":
                        case "AXAX":
                        case "AXXA":
                        case "AXXX":
                        case "XAAA":
                        case "XAAB":
                        case "XAAX":
                        case "XABB":
                        case "XABC":
                        case "XABX":
                        case "XAXA":
                        case "XAXX":
                        case "XXAA":
                        case "XXAB":
                        case "XXAX":
                        case "XXXA":
                            return true;

                        default:
                            return false;
                    }

                // Unknown, the masks and any other value are invalid.
                default:
                    return false;
            }
        }

        /// <summary>
        /// The logger is named after this class, which reflection finds as the declaring type of
        /// the static initializer running this line.
        /// </summary>
        private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));
    }
}
