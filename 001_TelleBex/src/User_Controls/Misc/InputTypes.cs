/*
 * Lists the kinds of value an input field can accept.
 */
using System;

namespace TelleBex.User_Controls.Misc
{
    public enum InputTypes 
    {
        String,
        Int,
        UInt,
        Double,
        UDouble
    }
}
