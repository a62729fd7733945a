/*
 * Declares interfaces for hardware keys, the lock screen, motion activity and a fall-reporter
 * service, with no implementations here. SignificantActivity has no members yet and is only the
 * element type of QueryAsync's result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalteLin.Model.Interfaces
{
    public interface ILocalHWKey
    {
        event EventHandler Click;
        void HWKeySetId(int keyId);
        void HWKeyPressDuration(int keypress_duration);
        void HWKeyEnable(bool enable);
    }

    /// <summary>
    /// The two wake-lock methods return a bool result to the caller.
    /// </summary>
    public interface ILocalLockScreen
    {
        void ShowLockScreen(long id);
        bool EnableProximityWakeLock();
        bool DisableProximityWakeLock();
    }
}

namespace ZalteLin.Model
{
    public interface IMotionActivityService
    {
        /// <summary>
        /// The service hands back a data manager, and callers query activity through that manager.
        /// </summary>
        ILocalMotionActivityDataManager StartMotionActivityService();
    }

    public interface ILocalMotionActivityDataManager
    {
        Task<bool> CheckAuthorizationAsync();
        /// <summary>
        /// The dates bound the period asked for.
        /// </summary>
        Task<List<SignificantActivity>> QueryAsync(DateTime startDate, DateTime endDate);
    }

    public class SignificantActivity
    {
    }
}

namespace ZalteLin.Logic.FallReporter
{
    public interface IServiceHandler
    {
        void StartService();
        void StopService();
    }
}
