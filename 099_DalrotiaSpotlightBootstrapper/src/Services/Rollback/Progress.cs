/*
 * Wraps an int progress value, converting implicitly to and from int so either can stand for the
 * other.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Services.Rollback
{
    internal readonly struct Progress
    {
        public readonly int Value;

        public Progress(int value)
        {
            Value = value;
        }

        public static implicit operator int(Progress p) => p.Value;

        public static implicit operator Progress(int value) => new Progress(value);
    }
}
