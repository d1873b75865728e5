using System;
using System.Reflection;

namespace ManicTime.Client.Win.Migrator.Processes
{
    public static class FileLocker
    {
        /// <summary>The exception that caused the failure, under the wrappers that tasks, reflection and the container put around it.</summary>
        public static Exception FindImportantException(Exception exception)
        {
            while (exception.InnerException != null
                   && (exception is AggregateException || exception is TargetInvocationException
                       || exception is TypeInitializationException || exception is Autofac.Core.DependencyResolutionException))
                exception = exception.InnerException;
            return exception;
        }
    }
}
