/*
 * Android IServiceHandler implementation whose start and stop calls both do nothing.
 */
using Android.Content;
using AndroidX.Work;
using Newtonsoft.Json;
using ZalteLin.Common;
using ZalteLin.Logic.FallReporter;

namespace ZalteLin.Droid
{
    class LocalServiceHandler : IServiceHandler
    {
        public void StartService()
        {

        }

        public void StopService()
        {

        }
    }
}
