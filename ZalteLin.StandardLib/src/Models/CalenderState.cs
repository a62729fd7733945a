using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models
{
    public enum CalenderState
    {
        /// <summary>
        /// Members take integer values in declaration order, starting at zero.
        /// </summary>
        UserSetup,
        EveryDay,
        EveryOtherDay,
        WeekdaysOnly,
        WeekEndsOnly,
        // The screens' names; the numbers are stored on the server.
        Custom = UserSetup,
        Weekdays = WeekdaysOnly,
        Weekends = WeekEndsOnly
    }
}
