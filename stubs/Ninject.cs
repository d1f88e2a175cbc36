// Stand-in for the Ninject, Ninject.Web.Common and Ninject.MVC5 packages (not served here):
// only the members that src/App_Start/NinjectWebCommon.cs calls, written from those calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        Binding<T> Bind<T>();
        object Get(Type type);
    }

    public class StandardKernel : IKernel
    {
        internal readonly Dictionary<Type, Func<object>> bindings = new Dictionary<Type, Func<object>>();

        public Binding<T> Bind<T>() { return new Binding<T>(this); }

        // Through its binding, else a class through its constructor with the most parameters.
        public object Get(Type type)
        {
            Func<object> make;
            if (bindings.TryGetValue(type, out make)) return make();
            if (type.IsAbstract) return null;
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            return ctor == null ? null : ctor.Invoke(ctor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        public void Dispose() { bindings.Clear(); }
    }

    public class Binding<T>
    {
        readonly StandardKernel kernel;
        internal Binding(StandardKernel kernel) { this.kernel = kernel; }
        public void To<TImplementation>() where TImplementation : T { kernel.bindings[typeof(T)] = () => kernel.Get(typeof(TImplementation)); }
        public void ToMethod(Func<IKernel, T> method) { kernel.bindings[typeof(T)] = () => method(kernel); }
    }
}

namespace Ninject.Web.Common
{
    public class Bootstrapper
    {
        static IKernel kernel;
        public IKernel Kernel { get { return kernel; } }

        // Ninject.MVC5's join: MVC builds controllers (and what they need) through the kernel.
        public void Initialize(Func<IKernel> createKernel)
        {
            kernel = createKernel();
            DependencyResolver.SetResolver(t => kernel.Get(t), t => new object[0]);
        }

        public void ShutDown() { kernel.Dispose(); }
    }

    // Hands the HttpApplication to the IHttpModule bound in the kernel.
    public class NinjectHttpModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            ((IHttpModule)new Bootstrapper().Kernel.Get(typeof(IHttpModule))).Init(application);
        }
        public void Dispose() { }
    }

    // No request scope or property injection here: nothing to do.
    public class OnePerRequestHttpModule : IHttpModule
    {
        public void Init(HttpApplication application) { }
        public void Dispose() { }
    }

    public class HttpApplicationInitializationHttpModule : OnePerRequestHttpModule { }
}
