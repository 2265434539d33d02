/*
 * Exposes Debug.WriteLine and Debug.WriteLineIf as delegates compiled at runtime from expression
 * trees. Calls made through these delegates are not removed from builds without DEBUG, unlike
 * direct calls to the Conditional-marked Debug methods.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;

namespace Dalrotia.Optimizer.Common.Tools
{
    public class DbgOut
    {
        private static readonly ParameterExpression PBool = Expression.Parameter(typeof(bool), "message");
        private static readonly ParameterExpression PString = Expression.Parameter(typeof(string), "condition");

        /// <summary>
        /// Static fields initialize in textual order, so the parameter fields above must stay
        /// declared before these call expressions, or the expressions would be built from null.
        /// </summary>
        private static readonly MethodCallExpression CallExp =
            Expression.Call(typeof (Debug).GetMethod("WriteLine", new Type[] {typeof (string)} ), PString);


        public static Action<string> WriteLine  = Expression.Lambda<Action<string>>(CallExp, PString).Compile();



        private static readonly MethodCallExpression CallExpIf =
            Expression.Call(typeof(Debug).GetMethod("WriteLineIf", new[] { typeof(bool), typeof(string) }), PBool, PString);

        public static Action<bool, string> WriteLineIf = Expression.Lambda<Action<bool, string>>(CallExpIf, PBool, PString).Compile();


    }
}
