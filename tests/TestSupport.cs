using System;
using System.IO;
using System.Reflection;
using Xunit;

// The service keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENNEZO.Tests
{
    internal static class TestSupport
    {
        public static string Base
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>Calls a static member of Program, public or not.</summary>
        public static object Call(string name, params object[] args)
        {
            MethodInfo method = typeof(Program).GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return method.Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static object Get(string name)
        {
            return typeof(Program).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        public static void Set(string name, object value)
        {
            typeof(Program).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
        }

        public static void Delete(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }
    }
}
