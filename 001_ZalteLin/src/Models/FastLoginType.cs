using System;

namespace ZalteLin.Models
{
    [Flags]
    public enum FastLoginType
    {
        Biometric = 1,
        Graphic = 2
    }
}
