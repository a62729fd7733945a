using System.Collections.Generic;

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
                // Reads jS_PostDays[0], so each model needs at least one post day or this throws.
                return -x.postScedulingModel.jS_PostDays[0].postTime.CompareTo(y.postScedulingModel.jS_PostDays[0].postTime);
            }
            return -result;
        }
    }
}
