/*
 * An immutable uninstall reason made of Id, Text and Index. ToString returns Text, so the reason
 * displays as its translated wording.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    internal class Reason
    {
        public Reason(string id, string text, int index)
        {
            Id = id;
            Text = text;
            Index = index;
        }

        public string Id { get; }
        public string Text { get; }
        public int Index { get; }

        public override string ToString()
        {
            return Text;
        }
    }
}
