// Stand-in for PostSharp (not served): the members TraceAttribute and TraceApiAttribute use. The
// weaving is handed on to AspectInjector: every attribute deriving from OnMethodBoundaryAspect
// triggers MethodBoundaryAdvice around the method it is put on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AspectInjector.Broker;

namespace PostSharp.Aspects
{
    [Injection(typeof(MethodBoundaryAdvice), Inherited = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs args) { }
        public virtual void OnSuccess(MethodExecutionArgs args) { }
        public virtual void OnException(MethodExecutionArgs args) { }
        public virtual void OnExit(MethodExecutionArgs args) { }
    }

    public class MethodExecutionArgs
    {
        public MethodExecutionArgs(MethodBase method, IEnumerable<object> arguments)
        {
            Method = method;
            Arguments = arguments.ToList();
        }

        public MethodBase Method { get; }
        public IList<object> Arguments { get; }
        public object ReturnValue { get; set; }
        public Exception Exception { get; set; }
    }

    [Aspect(Scope.Global)]
    public class MethodBoundaryAdvice
    {
        [Advice(Kind.Around, Targets = Target.Method)]
        public object Around([Argument(Source.Target)] Func<object[], object> target,
            [Argument(Source.Arguments)] object[] arguments, [Argument(Source.Metadata)] MethodBase method,
            [Argument(Source.Triggers)] Attribute[] triggers)
        {
            var aspects = triggers.OfType<OnMethodBoundaryAspect>().ToList();
            var args = new MethodExecutionArgs(method, arguments);
            aspects.ForEach(a => a.OnEntry(args));
            try
            {
                args.ReturnValue = target(arguments);
                aspects.ForEach(a => a.OnSuccess(args));
                return args.ReturnValue;
            }
            catch (Exception ex)
            {
                args.Exception = ex;
                aspects.ForEach(a => a.OnException(args));
                // This always rethrows after OnException. PostSharp's MethodExecutionArgs also has
                // a FlowBehavior that OnException can set to swallow the exception or return
                // normally; this stub has no such property.
                throw;
            }
            finally
            {
                aspects.ForEach(a => a.OnExit(args));
            }
        }
    }
}
