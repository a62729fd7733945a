/*
 * Implements the motion-activity service for Android without any data. Starting the service
 * returns null. The nested data manager always reports authorization as false and returns a null
 * activity list for any date range.
 */
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using ZalteLin.Common;
using ZalteLin.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalteLin.Droid
{
    public class LocalMotionActivityService : IMotionActivityService
    {
        public class ActivityDataManager : ILocalMotionActivityDataManager
        {
            public Task<bool> CheckAuthorizationAsync()
            {
                // Task.Run wraps the constant so callers can await it the same way on every
                // platform.
                return Task.Run(() => { return false; });
            }

            public Task<List<SignificantActivity>> QueryAsync(DateTime startDate, DateTime endDate)
            {
                return Task.Run<List<SignificantActivity>>(() => {
                    return (List<SignificantActivity>)null;
                });
            }
        }

        public ILocalMotionActivityDataManager StartMotionActivityService()
        {
            return null;
        }
    }
}
