using System;
using System.Runtime.Serialization;

namespace CrtImplementationDetails
{
    /// <summary>
    /// Inside CrtImplementationDetails this type shadows System.Exception, so the other types here
    /// write System.Exception in full.
    /// </summary>
    [Serializable]
    internal class Exception : System.Exception
    {
        /// <summary>
        /// Protected serialization constructor, needed so [Serializable] instances can be rebuilt.
        /// </summary>
        protected Exception(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public Exception(string message, System.Exception innerException)
            : base(message, innerException) { }

        public Exception(string message)
            : base(message) { }
    }

    // This class will be used to wrap all exceptions having to do 
    // with the loading of a mixed mode assembly containing a C++ module.
    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public ModuleLoadException(string message, System.Exception innerException)
            : base(message, innerException) { }

        public ModuleLoadException(string message)
            : base(message) { }
    }

    // This type will be used if an exception occurs while handling
    // the primary exception.
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        // Further formatted the original exception text to add
        // information on the secondary exception that occurred in the
        // exception handling routine.
        private const string formatString =
            "\n{0}: {1}" +
            "\n--- Start of primary exception ---\n{2}" +
            "\n--- End of primary exception ---" +
            "\n\n--- Start of nested exception ---\n{3}" +
            "\n--- End of nested exception ---\n";
        private System.Exception _NestedException;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
            // The key must match the one written in GetObjectData.
            this.NestedException =
                (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
        }

        public ModuleLoadExceptionHandlerException(
            string message, System.Exception innerException, System.Exception nestedException)
            : base(message, innerException) 
        {
            this.NestedException = nestedException;
        }

        public System.Exception NestedException 
        {
            get { return _NestedException; }
            set { _NestedException = value; }
        }

        // This is the route whereby we format the inner exception,
        // the nested exception, and wrap it all in a new exception.
        // The standard routine will only deal with the primary exception.
        public override string ToString()
        {
            string innerStack, nestedStack;

            // A missing inner or nested exception becomes an empty section, so both start and end
            // markers always appear.
            if (this.InnerException != null)
                innerStack = this.InnerException.ToString();
            else
                innerStack = System.String.Empty;

            if (this.NestedException != null)
                nestedStack = this.NestedException.ToString();
            else
                nestedStack = System.String.Empty;

            // Type name and message first, then the inner and nested text, each between its own
            // start and end markers.
            return (String.Format(formatString, this.GetType(), this.Message,
                innerStack, nestedStack));
        }

        /// <summary>
        /// An override of the critical base GetObjectData must itself be security critical.
        /// </summary>
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info,
                                      StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored as System.Exception, null included, and read back by the protected
            // constructor.
            info.AddValue("NestedException", NestedException, typeof(System.Exception));
        }
    }
}
