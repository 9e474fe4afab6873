/*
 * The C# compiler recognizes these three attributes by their full names, so declaring them here
 * lets Logger's optional parameters receive the caller's member name, file path and line number.
 * Each one applies only to parameters, and a parameter can carry it only once.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(System.AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class CallerMemberNameAttribute : System.Attribute
    {
        public CallerMemberNameAttribute()
        {
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class CallerFilePathAttribute : System.Attribute
    {
        public CallerFilePathAttribute()
        {
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class CallerLineNumberAttribute : System.Attribute
    {
        public CallerLineNumberAttribute()
        {
        }
    }
}
