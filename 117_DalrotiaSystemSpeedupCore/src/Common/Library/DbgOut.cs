/*
 * Exposes Debug.WriteLine and Debug.WriteLineIf as delegates that are compiled once from
 * expression trees when the class initializes. The call is built at runtime, not written at a call
 * site. The compiler's Conditional("DEBUG") removal therefore does not apply, and callers reach
 * the Debug listeners even when they are compiled without DEBUG.
 */
using System;
using System.Linq.Expressions;
using System.Diagnostics;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class DbgOut
    {
        // create lambda that does "Debug.WriteLine(string)"
        static private ParameterExpression pBool = Expression.Parameter(typeof(bool), "message");
        static private ParameterExpression pString = Expression.Parameter(typeof(string), "condition");
        static private MethodCallExpression callExp = Expression.Call(typeof(System.Diagnostics.Debug).GetMethod("WriteLine", new[] { typeof(string) }), pString);
        public static Action<string> WriteLine = Expression.Lambda<Action<string>>(callExp, new ParameterExpression[] { pString }).Compile();
        static private MethodCallExpression callExpIf = Expression.Call(typeof(System.Diagnostics.Debug).GetMethod("WriteLineIf", new[] { typeof(bool), typeof(string) }), pBool, pString);
        public static Action<bool, string> WriteLineIf = Expression.Lambda<Action<bool, string>>(callExpIf, new ParameterExpression[] { pBool, pString }).Compile();
    }
}
