// Namespaces App imports; their types were never part of the first commit.
namespace Dalrotia.Optimizer.UI.Common.AsyncMessageDialog { }
