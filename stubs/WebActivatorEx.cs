// Stand-in for the WebActivatorEx package (not served here): runs the site's start methods
// before the application starts, and its shutdown methods when it ends.
using System;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;

[assembly: System.Web.PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    public class PreApplicationStartMethodAttribute : Attribute
    {
        public Type Type; public string MethodName;
        public PreApplicationStartMethodAttribute(Type type, string methodName) { Type = type; MethodName = methodName; }

        public void Call() { Type.GetMethod(MethodName).Invoke(null, null); }
    }

    public class ApplicationShutdownMethodAttribute : PreApplicationStartMethodAttribute
    {
        public ApplicationShutdownMethodAttribute(Type type, string methodName) : base(type, methodName) { }
    }

    public static class ActivationManager
    {
        public static void Run()
        {
            // Start methods run in the order the attributes are found, with no Order setting as in
            // WebActivatorEx; shutdown methods run on AppDomain unload, unlike WebActivatorEx,
            // which runs them when its HTTP module is disposed.
            var all = BuildManager.GetReferencedAssemblies().Cast<Assembly>().SelectMany(a => a.GetCustomAttributes<PreApplicationStartMethodAttribute>()).ToList();
            all.Where(a => !(a is ApplicationShutdownMethodAttribute)).ToList().ForEach(a => a.Call());
            AppDomain.CurrentDomain.DomainUnload += (s, e) => all.OfType<ApplicationShutdownMethodAttribute>().ToList().ForEach(a => a.Call());
        }
    }
}
