using System.Diagnostics.Contracts;
using System.Linq.Expressions;

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
}
