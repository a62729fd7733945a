/*
 * A flags enum, so Biometric | Graphic is 3, meaning both.
 */
using System;

namespace ZalteLin.Models
{
    [Flags]
    public enum FastLoginType
    {
        None = 0,
        Biometric = 1,
        Graphic = 2
    }
}
