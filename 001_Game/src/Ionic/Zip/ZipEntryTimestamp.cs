/*
 * Bit flags that can be combined; for example DOS | Unix is 5.
 */
using System;

namespace Ionic.Zip
{
    [Flags]
    public enum ZipEntryTimestamp
    {
        None    = 0,
        DOS     = 0x1,
        Windows = 0x2,
        Unix    = 0x4,
        InfoZip1 = 0x8,
    }
}
