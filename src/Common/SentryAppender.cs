using log4net.Appender;
using log4net.Core;
using SharpRaven;
using SharpRaven.Data;
using System;

namespace BelsaRen.Common
{
    public class SentryAppender : AppenderSkeleton
    {
        private RavenClient _ravenClient;

        public string DSN { get; set; }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            _ravenClient = new RavenClient(DSN, null, null, null);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var message = loggingEvent.RenderedMessage;
            var exception = loggingEvent.GetExceptionString();
            if (!string.IsNullOrEmpty(exception))
            {
                message += Environment.NewLine + exception;
            }
            _ravenClient.Capture(new SentryEvent(message));
        }
    }
}
