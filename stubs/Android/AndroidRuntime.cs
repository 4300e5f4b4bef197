// Stands in for Android.Runtime (Mono.Android): JNIEnv's references, method IDs and calls, resolved onto the
// managed stand-in objects instead of a Java VM, and the [GeneratedEnum] marker.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public struct JValue
    {
        public JValue(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    public static class JNIEnv
    {
        static readonly Dictionary<IntPtr, object> References = new Dictionary<IntPtr, object>();
        static long _lastReference;

        public static IntPtr NewArray(char[] array) => array == null ? IntPtr.Zero : NewRef((char[])array.Clone());

        public static void CopyArray(IntPtr src, char[] dest) => Array.Copy((char[])Resolve(src), dest, dest.Length);

        public static void DeleteLocalRef(IntPtr handle)
        {
            lock (References)
            {
                References.Remove(handle);
            }
        }

        /// <summary>
        /// A method ID names a public method of the class, matched by name without regard to case.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr klass, string name, string signature)
        {
            var type = ((Java.Lang.Class)Resolve(klass)).Type;
            var argumentCount = 0;
            for (var i = 1; signature[i] != ')'; i++, argumentCount++)
            {
                while (signature[i] == '[')
                {
                    i++;
                }
                if (signature[i] == 'L')
                {
                    i = signature.IndexOf(';', i);
                }
            }
            // Only the number of arguments is taken from the signature; the argument types and
            // return type are not compared, unlike JNI, which matches the whole signature. When no
            // method matches, First throws InvalidOperationException where JNI raises
            // NoSuchMethodError.
            return NewRef(type.GetMethods().First(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                                                       && m.GetParameters().Length == argumentCount));
        }

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            var method = (System.Reflection.MethodInfo)Resolve(jmethod);
            method.Invoke(Resolve(jobject), parms.Select(p => Resolve(p.Handle)).ToArray());
        }

        internal static IntPtr NewRef(object value)
        {
            lock (References)
            {
                var handle = new IntPtr(++_lastReference);
                References[handle] = value;
                return handle;
            }
        }

        static object Resolve(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            lock (References)
            {
                return References[handle];
            }
        }
    }
}
