/*
 * Bit flags, combinable with |, each switching on one string cleanup step.
 */
using System;

namespace Zero.Extension{
    [Flags]
    public enum StringCleanerOption{
        RemoveMoreEmpty=1,
        RemoveNewLine=2,
        RemoveEmptyBeforePunctuation=4,
        RemoveTab=8
    }
}
