// Stand-in for Xamarin.Mac (macOS frameworks): ObjCRuntime's selector, here just its name.
namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name) { Name = name; }
        public string Name { get; }
    }
}
