/*
 * Holds one process-wide composite sink that starts with a file sink. AttachSink adds more sinks
 * to it, and GetLogger passes it to each Logger along with the type's short name.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Logging
{
    public static class LoggerFactory
    {
        private static readonly CompositeSink CompositeSink = new CompositeSink().With(new FileSink());

        public static void AttachSink(ILoggerSink sink)
        {
            CompositeSink.With(sink);
        }

        public static ILogger GetLogger<T>()
        {
            return new Logger(CompositeSink, typeof(T).Name);
        }

        public static ILogger<T> GetTypedLogger<T>()
        {
            return new TypedLogger<T>();
        }
    }
}
