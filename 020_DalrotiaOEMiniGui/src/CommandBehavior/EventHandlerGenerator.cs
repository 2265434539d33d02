namespace Dalrotia.OE.MiniGui.CommandBehavior
{
    using System;
    using System.Reflection;
    using System.Reflection.Emit;

    public static class EventHandlerGenerator
    {
        /// <summary>
        /// Builds a delegate of eventHandlerType that is closed over methodInvoker. Only event
        /// types with a void Invoke are accepted.
        /// </summary>
        public static Delegate CreateDelegate(Type eventHandlerType, MethodInfo methodToInvoke, object methodInvoker)
        {
            MethodInfo eventHandlerInvokeMethod = eventHandlerType.GetMethod("Invoke");
            Type returnType = eventHandlerInvokeMethod.ReturnParameter.ParameterType;
            if (returnType != typeof(void))
            {
                throw new ApplicationException(
                    "Delegate has a return type. This only supports event handlers that are void");
            }

            ParameterInfo[] delArgs = eventHandlerInvokeMethod.GetParameters();
            Type[] argTypes = new Type[delArgs.Length + 1];
            // Argument 0 is the invoker, so the event's own arguments are arguments 1 to n.
            argTypes[0] = methodInvoker.GetType();

            for (int i = 0; i < delArgs.Length; i++)
            {
                argTypes[i + 1] = delArgs[i].ParameterType;
            }

            // this method is called when the event occurs
            DynamicMethod handler = new DynamicMethod(string.Empty, null, argTypes, typeof(EventHandlerGenerator));

            ILGenerator gen = handler.GetILGenerator();

            // declare local variables
            LocalBuilder arr = gen.DeclareLocal(typeof(object[]));

            // Load the number of arguments plus one onto the evaluation stack
            gen.Emit(OpCodes.Ldc_I4, delArgs.Length + 1);

            // create an array with that size and store in arr
            gen.Emit(OpCodes.Newarr, typeof(object));
            gen.Emit(OpCodes.Stloc, arr);

            // Slot 0 of the array stays null, and the event arguments fill slots 1 to n. For
            // example, (sender, e) gives [null, sender, e].
            for (int cnt = 1; cnt < delArgs.Length + 1; cnt++)
            {
                // Load arr onto the evaluation stack and append all the other args
                gen.Emit(OpCodes.Ldloc, arr);

                // Load the value of cnt onto the evaluation stack
                gen.Emit(OpCodes.Ldc_I4, cnt);

                // Load the value of arg(cnt) onto the evaluation stack 
                gen.Emit(OpCodes.Ldarg, cnt);

                // Put arg[cnt] to the parameter list
                gen.Emit(OpCodes.Stelem_Ref);
            }

            // Load arg 0, the method invoker
            gen.Emit(OpCodes.Ldarg_0);

            // Load arr onto the evaluation stack
            gen.Emit(OpCodes.Ldloc, arr);

            // Call the method on the evaluation stack
            gen.EmitCall(OpCodes.Call, methodToInvoke, null);
            // The Pop discards the value left by methodToInvoke, which is called on the invoker
            // with the array as its argument.
            gen.Emit(OpCodes.Pop);
            gen.Emit(OpCodes.Ret);
            // Binding methodInvoker as the first argument gives the delegate the exact parameter
            // list of the event.
            return handler.CreateDelegate(eventHandlerType, methodInvoker);
        }
    }
}
