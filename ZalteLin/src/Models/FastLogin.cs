/*
 * One saved fast-login account: credentials, the enabled FastLoginType flags, a graphic password,
 * biometric and graphic lock states, and the graphic error count. LastLoginTime defaults to the
 * local time the object is created.
 */
using System;

namespace ZalteLin.Models
{
    public class FastLogin
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public FastLoginType FastLoginType { get; set; }

        public string GraphicsLoginPassword { get; set; } = null;

        public DateTime? WithdrawalValidateTime { get; set; } = null;

        public DateTime LastLoginTime { get; set; } = DateTime.Now;

        public bool IsBiometricLocked { get; set; } = false;

        public bool IsGraphicsLocked { get; set; } = false;

        public int GraphicsLoginErrorCount { get; set; } = 0;
    }
}
