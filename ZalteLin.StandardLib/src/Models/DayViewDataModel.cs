/*
 * Pairs post scheduling data with a display time, and orders such entries by time, then entries
 * without system scheduling first, then system entries with more sectors and tags first, then by
 * message.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Models.API;
using System;
using System.Collections.Generic;

namespace ZalteLin.StandardLib.Models
{
    /// <summary>
    /// Class used to hold display data for a post.
    /// </summary>
    public class DayViewDataModel
    {
        public PostScheduling postScheduling { get; set; }
        public SystemPostSchedulingModle systemPostSchedulingModle { get; set; }
        public DateTime postTime { get; set; }
    }

    /// <summary>
    /// Comparator used to sort post display data.
    /// </summary>
    public class DayViewDataIndeviualSort : IComparer<DayViewDataModel>
    {
        public int Compare(DayViewDataModel x, DayViewDataModel y)
        {
            // Earlier postTime sorts first; only equal times reach the tie-breaks.
            int compare = x.postTime.CompareTo(y.postTime);
            if (compare == 0)
            {
                // At equal times an entry with no system scheduling sorts before one that has it.
                if (x.systemPostSchedulingModle == null && y.systemPostSchedulingModle != null)
                {
                    return -1;
                }
                else if (x.systemPostSchedulingModle != null && y.systemPostSchedulingModle == null)
                {
                    return 1;
                }
                else if (x.systemPostSchedulingModle == null && y.systemPostSchedulingModle == null)
                {
                    return 0;
                }

                else
                {
                    // Negated totals put the larger count first: 2 sectors and 1 tag give -3, 1
                    // sector and no tags give -1, and -3 < -1, so x sorts earlier. Both arrays
                    // must be non-null.
                    compare = (-x.systemPostSchedulingModle.jS_Sectors.Length - x.systemPostSchedulingModle.jS_Tags.Length).CompareTo(-y.systemPostSchedulingModle.jS_Tags.Length - y.systemPostSchedulingModle.jS_Sectors.Length);
                    if (compare != 0)
                    {
                        return compare;
                    }
                    else
                    {
                        // Last tie-break uses postScheduling, not the system model, with
                        // culture-aware string order; a null post or message on x throws
                        // NullReferenceException.
                        return x.postScheduling.jS_Post.message.CompareTo(y.postScheduling.jS_Post.message);
                    }
                }
            }
            else
            {
                return compare;
            }
        }
    }

}
