using System.Collections.Generic;
using System.Linq;

namespace ZalteLin.StandardLib.Models.API
{
    /// <summary>
    /// Class created to sort system posts by individual time element
    /// </summary>
    public class SystemPostIndeviualSort : IComparer<SystemPostSchedulingModle>
    {
        /// <summary>
        /// Sorts newest start first; on equal starts, the later first post time comes first.
        /// </summary>
        public int Compare(SystemPostSchedulingModle x, SystemPostSchedulingModle y)
        {
            var result = x.postScedulingModel.jS_Post.startTime.CompareTo(y.postScedulingModel.jS_Post.startTime);
            if (result == 0)
            {
                // A model without post days counts as 00:00, so it comes after those with later times.
                return -x.postScedulingModel.jS_PostDays.Select(d => d.postTime).FirstOrDefault().CompareTo(y.postScedulingModel.jS_PostDays.Select(d => d.postTime).FirstOrDefault());
            }
            return -result;
        }
    }
}
