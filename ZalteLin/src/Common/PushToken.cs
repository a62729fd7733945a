using System;

namespace ZalteLin.Common
{
    /// <summary>
    /// Holds the device's push token as the platform reports it ("android:..." on Android).
    /// </summary>
    public class PushToken
    {
        public static event EventHandler RequestTokenHandler;

        public string Token { get; private set; }

        public void OnToken(string token)
        {
            Token = token;
        }
    }
}
