using Newtonsoft.Json;
using NLog;
using Rensavio.Logging.Standard.BusinessObjects.Enumerator;
using Rensavio.Logging.Standard.BusinessObjects.Implementation;
using Rensavio.Logging.Standard.BusinessServices.Implementation;
using PostSharp.Aspects;
using PostSharp.Serialization;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;

namespace Rensavio.Logging.Standard
{
    /// <summary>
    /// PostSharp serializes the aspect at build time and restores it at run time, so instance state
    /// such as ApplicationName must survive that round trip.
    /// </summary>
    [PSerializable]
    public class TraceAttribute : OnMethodBoundaryAspect
    {
        /// <summary>
        /// One logger is shared by every traced method in the process, because the field is static.
        /// </summary>
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This value is copied into each LogInfo and begins the alert subject.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// The notification service the exception alert goes to, its key and the alert's receiver.
        /// </summary>
        public string NotificationServiceUrl { get; set; }
        public string NotificationServiceApiKey { get; set; }
        public string ExceptionReceiverAddress { get; set; }

        public TraceAttribute()
        {
        }

    #region AOP

        /// <summary>
        /// Method executed <b>before</b> the body of methods to which this aspect is applied.
        /// </summary>
        /// <param name="args">Event arguments specifying which method
        /// is being executed, which are its arguments, and how should the execution continue
        /// after the execution of <see cref="OnEntry"/>.</param>
        public override void OnEntry(MethodExecutionArgs args)
        {
            // Method can be null, so the name falls back to an empty string and the banner is
            // still written.
            Logger.Info("-----------------------------------OnEntry : " + (args.Method != null ? args.Method.Name : "") + "-----------------------------------");
            Logger.Info(GetLogInfo(args));
        }

        /// <summary>
        /// Method executed <b>after</b> the body of methods to which this aspect is applied,
        /// but only when the method successfully returns (i.e. when no exception flies out
        /// the method body).
        /// </summary>
        /// <param name="args">Event arguments specifying which method
        /// is being executed and which are its arguments.</param>
        public override void OnSuccess(MethodExecutionArgs args)
        {
            Logger.Info("OnSuccess : " + (args.Method != null ? args.Method.Name : ""));
            LogReturnValue(args);
        }


        /// <summary>
        /// Method executed when the body of methods to which this aspect is applied
        /// throws an exception.
        /// </summary>
        /// <param name="args">Event arguments specifying which method
        /// is being executed and which are its arguments, and giving the <see cref="T:PostSharp.Extensibility.MethodExecutionArgs.Exception" />
        /// property so the exception can be examined.
        /// Setting the <see cref="T:PostSharp.Extensibility.MethodExecutionArgs.FlowBehavior" /> property
        /// makes it possible to decide whether to swallow this exception (<see cref="F:PostSharp.Extensibility.FlowBehavior.Continue" />,
        /// <see cref="F:PostSharp.Extensibility.FlowBehavior.Return" />), rethrow the original exception
        /// (<see cref="F:PostSharp.Extensibility.FlowBehavior.Default" />, <see cref="F:PostSharp.Extensibility.FlowBehavior.RethrowException" />),
        /// or throw a new exception (<see cref="F:PostSharp.Extensibility.FlowBehavior.ThrowException" />).</param>
        public override void OnException(MethodExecutionArgs args)
        {
            if (args.Exception != null)
            {
                Logger.Info("OnException : " + (!string.IsNullOrEmpty(args.Exception.Message) ? args.Exception.Message : ""));
            }
            // Each exception creates a new notifier, addressed by the attribute's own properties.
            BasicEmailNotification emailNotification = CreateEmailNotification();
            // The aspect builds the alert before the exception leaves the method; FlowBehavior is
            // not changed, so the original exception still propagates.
            LogInfo logInfo = GetLogInfo(args,LogType.OnException);
            emailNotification.SendNotification(logInfo);
        }




        /// <summary>
        /// Method executed <b>after</b> the body of methods to which this aspect is applied,
        /// even when the method exits with an exception (this method is invoked from
        /// the <b>finally</b> block).
        /// </summary>
        /// <param name="args">Event arguments specifying which method
        /// is being executed, which are its arguments, and how it is terminating
        /// (normally or with an exception), and providing a special collection
        /// <see cref="P:PostSharp.Extensibility.MethodExecutionArgs.MethodExecutionTag" /> allowing the <b>OnEntry</b>
        /// method to communicate with <b>OnSucess</b> and <b>OnException</b>.</param>
        public override void OnExit(MethodExecutionArgs args)
        {
            Logger.Info("-----------------------------------OnExit : " + (args.Method != null ? args.Method.Name : "") + "-----------------------------------");
        }
        #endregion

        #region LogInformation

        /// <summary>
        /// This builds the alert payload, which holds only a pointer to the log file and never the
        /// argument values themselves.
        /// </summary>
        private LogInfo GetLogInfo(MethodExecutionArgs args,LogType logType)
        {
            LogInfo logInfo = new LogInfo() { ApplicationName = this.ApplicationName };
            if (args.Method != null && args.Method.DeclaringType != null)
            {
                logInfo.ClassName = args.Method.DeclaringType.Namespace+"."+ args.Method.DeclaringType.Name;
            }
            if (args.Method != null)
            {
                logInfo.MethodName = args.Method.Name;
            }

            // Only a FileTarget named "logfile" is used; with any other name or type the file name
            // stays empty.
            var fileTarget = Logger.Factory.Configuration.AllTargets.FirstOrDefault(x => x.Name == "logfile") as NLog.Targets.FileTarget;
            string fileName = string.Empty;

            if (fileTarget != null)
            {
                var logEventInfo = new NLog.LogEventInfo { TimeStamp = DateTime.Now };
                // The layout is rendered with the current time, so a date-based file name points
                // at today's file.
                fileName = fileTarget.FileName.Render(logEventInfo);
            }

            logInfo.Arguments = " Please look at log file(" + fileName + ") for more information about arguments.";
            // This dereferences args.Exception without a null check, so it relies on being called
            // only from OnException.
            logInfo.Message = args.Exception.Message;
            logInfo.StackTrace = args.Exception.StackTrace;
            if (logType == LogType.OnException)
            {
                // Subject is set only for OnException; for other log types it stays null.
                logInfo.Subject = logInfo.ApplicationName + " has got exception in method-" + logInfo.MethodName;
            }
            return logInfo;
        }

        /// <summary>
        /// This overload gives a multi-line text block, while the other overload gives a LogInfo
        /// object.
        /// </summary>
        private string GetLogInfo(MethodExecutionArgs args)
        {
           
            // Null arguments have a null type, so they print as " : null"; tables and collections
            // print only their count.
            var inputArgs = string.Join(" ,", args.Arguments.Select(p => string.Format("{0} : {1}", p?.GetType(), GetData(p))).ToList());
            StringBuilder logInfo = new StringBuilder();
            if (args.Method.DeclaringType != null)
            {
                logInfo.AppendLine("ClassName : " + args.Method.DeclaringType.Namespace + "." + args.Method.DeclaringType.Name);
            }
            logInfo.AppendLine("MethodName : " + args.Method.Name);
            logInfo.AppendLine("Arguments : " + inputArgs);
            return logInfo.ToString();
        }
        /// <summary>
        /// Some return values cannot be serialized, for example because of cycles or members that
        /// throw, and then the value's ToString output is logged instead.
        /// </summary>
        private void LogReturnValue(MethodExecutionArgs args)
        {

            try
            {
                Logger.Info("ReturnValue : " + (args.ReturnValue != null ? JsonConvert.SerializeObject(args.ReturnValue) : string.Empty));
            }
            catch
            {
                Logger.Info($"Return Value is : {args.ReturnValue}");
            }

        }
        /// <summary>
        /// DataTable is checked before ICollection on purpose, so a table is logged by its row
        /// count and not serialized.
        /// </summary>
        private string GetData<T>(T item)
        {
            if (item is DataTable table)
            {
                return table.Rows.Count.ToString();
            }

            if (item is ICollection collection)
            {
                return collection.Count.ToString();
            }

            // A large argument object is written out in full as indented JSON; one that cannot be
            // serialized is written as its ToString output, as return values are.
            try
            {
                return JsonConvert.SerializeObject(item, Formatting.Indented);
            }
            catch
            {
                return $"{item}";
            }
        }


        #endregion

        /// <summary>
        /// The notifier for an exception alert, addressed by this attribute's properties.
        /// </summary>
        protected BasicEmailNotification CreateEmailNotification()
        {
            return new BasicEmailNotification
            {
                NotificationServiceUrl = NotificationServiceUrl,
                NotificationServiceApiKey = NotificationServiceApiKey,
                ExceptionReceiverAddress = ExceptionReceiverAddress
            };
        }

        #region Serialization

        protected TraceAttribute(PortableFormatterConstructorContext context)
        {
        }

        public class Serializer : ReferenceTypeSerializer
        {
            public override void SerializeObject(object obj, IArgumentsWriter constructorArguments, IArgumentsWriter initializationArguments)
            {
                var attribute = (TraceAttribute)obj;
                initializationArguments.SetValue(nameof(ApplicationName), attribute.ApplicationName);
                initializationArguments.SetValue(nameof(NotificationServiceUrl), attribute.NotificationServiceUrl);
                initializationArguments.SetValue(nameof(NotificationServiceApiKey), attribute.NotificationServiceApiKey);
                initializationArguments.SetValue(nameof(ExceptionReceiverAddress), attribute.ExceptionReceiverAddress);
            }

            public override void DeserializeFields(object obj, IArgumentsReader initializationArguments)
            {
                var attribute = (TraceAttribute)obj;
                attribute.ApplicationName = initializationArguments.GetValue<string>(nameof(ApplicationName));
                attribute.NotificationServiceUrl = initializationArguments.GetValue<string>(nameof(NotificationServiceUrl));
                attribute.NotificationServiceApiKey = initializationArguments.GetValue<string>(nameof(NotificationServiceApiKey));
                attribute.ExceptionReceiverAddress = initializationArguments.GetValue<string>(nameof(ExceptionReceiverAddress));
            }

            public override object CreateInstance(Type type, IArgumentsReader constructorArguments)
            {
                return new TraceAttribute(null);
            }
        }

        #endregion
    }  
}