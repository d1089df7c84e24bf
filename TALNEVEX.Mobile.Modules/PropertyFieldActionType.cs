/*
 * Enumerates input transformations as bit flags; every value is a distinct power of two, so
 * several combine.
 */
using System;

namespace TALNEVEX.Mobile.Modules
{
    [Flags]
    public enum PropertyFieldActionType
    {
        None = 1,
        NoDoubleSpace = 2,
        ToUpperCase = 4,
        OnlyNumber = 8,
        NoSpace = 16
    }
}
