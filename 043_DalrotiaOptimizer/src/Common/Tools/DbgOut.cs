namespace Dalrotia.Optimizer.Common.Tools
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Provides a shortcut for debug output (no performance needed here, hence the Expression usage) 
    /// </summary>
    public class DbgOut
    {
        /// <summary>
        /// Used for conditional debug output.
        /// </summary>
        private static readonly ParameterExpression PBool;

        /// <summary>
        /// Used for buffer parameter in writing debug output.
        /// </summary>
        private static readonly ParameterExpression PString;

        /// <summary>
        /// Used for writing debug output without condition.
        /// </summary>
        private static readonly MethodCallExpression CallExp;

        /// <summary>
        /// Used to write debug output.
        /// </summary>
        public static Action<string> WriteLine;

        /// <summary>
        /// Used for writing debug output with condition.
        /// </summary>
        private static readonly MethodCallExpression CallExpIf;

        /// <summary>
        /// Used to write condition debug output.
        /// </summary>
        public static Action<bool, string> WriteLineIf;

        /// <summary>
        /// Initializes static members of the <see cref="DbgOut"/> class.
        /// </summary>
        static DbgOut()
        {
            PBool = Expression.Parameter(typeof(bool), "message");
            PString = Expression.Parameter(typeof(string), "condition");
            // Debug.WriteLine is looked up by reflection with its exact single-string signature,
            // so the overload choice does not depend on overload resolution at this call site.
            CallExp = Expression.Call(
                typeof(System.Diagnostics.Debug).GetMethod("WriteLine", new[] { typeof(string) }),
                PString);
            // The call goes through a compiled delegate instead of directly, so the DEBUG
            // condition of the calling assembly's build does not remove it.
            WriteLine = Expression.Lambda<Action<string>>(CallExp, PString).Compile();
            MethodInfo miWriteLineIf = typeof(System.Diagnostics.Debug).GetMethod(
                "WriteLineIf", new[] { typeof(bool), typeof(string) });
            // The condition is passed on to Debug.WriteLineIf, so a false flag suppresses the line
            // there and not in the caller.
            CallExpIf = Expression.Call(miWriteLineIf, PBool, PString);
            // The parameter order (bool, string) must match the Lambda parameter list, or Compile
            // rejects the expression.
            WriteLineIf = Expression.Lambda<Action<bool, string>>(CallExpIf, PBool, PString).Compile();
        }
    }
}
