/*
 * A PostSharp method-boundary aspect that writes NLog trace lines around each intercepted method.
 * On entry it logs a banner, then the class, method and arguments. On success it logs the return
 * value as JSON, and on exit it logs a closing banner. On exception it builds a LogInfo record and
 * hands it to an email notification; that record points to the rendered "logfile" path instead of
 * carrying argument values. The nested Serializer tells PostSharp how to rebuild the aspect
 * instance.
 */
using Newtonsoft.Json;
using NLog;
using NLog.Targets;
using Rensavio.Logging.Standard;
using Rensavio.Logging.Standard.BusinessObjects.Enumerator;
using Rensavio.Logging.Standard.BusinessObjects.Implementation;
using Rensavio.Logging.Standard.BusinessObjects.Interfaces;
using Rensavio.Logging.Standard.BusinessServices.Implementation;
using PostSharp.Aspects;
using PostSharp.Serialization;
using System;
using System.Linq;
using System.Text;

namespace Rensavio.Logging.WebApi.Standard
{
    /// <summary>
    /// PostSharp uses the nested Serializer class to persist this aspect and to recreate it.
    /// </summary>
    [Serializer(typeof(Serializer))]
    public class TraceApiAttribute : TraceAttribute
    {
        /// <summary>
        /// The logger is static and shared by every aspect instance, so all traced methods write to
        /// the logger named after this class.
        /// </summary>
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        public TraceApiAttribute()
        {
        }

        public override void OnEntry(MethodExecutionArgs args)
        {
            Logger.Info("-----------------------------------OnEntry : " + (args?.Method?.Name) + "-----------------------------------");
            Logger.Info(GetLogInfo(args));
        }

        public override void OnSuccess(MethodExecutionArgs args)
        {
            Logger.Info("OnSuccess : " + (args?.Method?.Name));
            LogReturnValue(args);
        }

        public override void OnException(MethodExecutionArgs args)
        {
            // Handles exception
            if (args.Exception != null)
                Logger.Info("OnException : " + (!string.IsNullOrEmpty(args?.Exception.Message) ? args?.Exception.Message : ""));

            // The emailed record carries no argument values; its Arguments text only names the log
            // file that holds them.
            BasicEmailNotification emailNotification = CreateEmailNotification();
            ILogInfo logInfo = GetLogInfo(args, LogType.OnException);

            emailNotification.SendNotification(logInfo);
        }

        public override void OnExit(MethodExecutionArgs args)
        {
            Logger.Info("-----------------------------------OnExit : " + (args?.Method?.Name) + "-----------------------------------");
        }

        private LogInfo GetLogInfo(MethodExecutionArgs args, LogType logType)
        {
            LogInfo logInfo = new LogInfo
            {
                ApplicationName = ApplicationName
            };
            if (args?.Method != null && args.Method.DeclaringType != null)
            {
                logInfo.ClassName = args.Method.DeclaringType.Namespace + "." + args.Method.DeclaringType.Name;
            }
            if (args?.Method != null)
            {
                logInfo.MethodName = args.Method.Name;
            }
            // The target is looked up by the name "logfile". If no such target exists, or it is
            // not a FileTarget, fileName stays empty and the text reads "log file()".
            FileTarget fileTarget = Logger.Factory.Configuration.AllTargets.FirstOrDefault(x => x.Name == "logfile") as FileTarget;
            string fileName = string.Empty;
            if (fileTarget != null)
            {
                // FileName is a layout, so it is rendered against a fresh event stamped with the
                // current time; date-based file names then resolve to the current file.
                var logEvent = new LogEventInfo { TimeStamp = DateTime.Now };
                fileName = fileTarget.FileName.Render(logEvent);
            }
            logInfo.Arguments = " Please look at log file(" + fileName + ") for more information about arguments.";
            logInfo.Message = args?.Exception.Message;
            logInfo.StackTrace = args?.Exception.StackTrace;
            // Only the exception path sets a subject. For example, application "Shop" failing in
            // Save gives "Shop has got exception in method-Save".
            if (logType == LogType.OnException)
            {
                logInfo.Subject = logInfo.ApplicationName + " has got exception in method-" + logInfo.MethodName;
            }
            return logInfo;
        }

        private string GetLogInfo(MethodExecutionArgs args)
        {

            // Each argument is written as its runtime type and indented JSON, or its ToString form
            // where JSON fails; a null argument gives an empty type name and the JSON "null".
            var inputArgs = string.Join(" ,", args.Arguments.Select(p =>
            {
                // Each argument is formatted as "type : data" and the parts are joined with " ,".
                // For example, arguments 5 and "a" give "System.Int32 : 5 ,System.String : "a"".
                return string.Format("{0} : {1}", p?.GetType(), GetData(p));
            }).ToList());

            StringBuilder logInfo = new StringBuilder();
            if (args?.Method.DeclaringType != null)
                logInfo.AppendLine("ClassName : " + args?.Method.DeclaringType.Namespace + "." + args?.Method.DeclaringType.Name);
            logInfo.AppendLine("MethodName : " + args?.Method.Name);
            logInfo.AppendLine("Arguments : " + inputArgs);
            return logInfo.ToString();
        }
        private void LogReturnValue(MethodExecutionArgs args)
        {
            try
            {
                // The return value is serialized without indentation, and a null return logs an
                // empty value.
                Logger.Info("ReturnValue : " + ((args?.ReturnValue) != null ? JsonConvert.SerializeObject(args?.ReturnValue) : string.Empty));
            }
            catch (Exception)
            {
                // If JSON serialization throws, the value's ToString form is logged instead.
                Logger.Info(String.Format("Return Value is: {0}", args?.ReturnValue));
            }

        }
        private string GetData<T>(T item)
        {
            try
            {
                // Arguments arrive here typed as object, so the serializer sees each argument's
                // runtime type.
                return JsonConvert.SerializeObject(item, Formatting.Indented);
            }
            catch (Exception)
            {
                return String.Format("{0}", item);
            }
        }

        #region Serialization

        /// <summary>
        /// This constructor is only used by Serializer.CreateInstance, which passes a null context.
        /// </summary>
        protected TraceApiAttribute(PortableFormatterConstructorContext context) : base(context)
        {
        }

        public class Serializer : TraceAttribute.Serializer
        {
            public override void SerializeObject(object obj, IArgumentsWriter constructorArguments, IArgumentsWriter initializationArguments)
            {
                base.SerializeObject(obj, constructorArguments, initializationArguments);
            }

            public override void DeserializeFields(object obj, IArgumentsReader initializationArguments)
            {
                base.DeserializeFields(obj, initializationArguments);
            }

            public override object CreateInstance(Type type, IArgumentsReader constructorArguments)
            {
                // A bare instance is created here; DeserializeFields then restores its fields
                // through the base serializer.
                return new TraceApiAttribute(null);
            }
        }

        #endregion
    }
}
