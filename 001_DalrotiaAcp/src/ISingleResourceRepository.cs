/*
 * Contract for reading one stored resource or replacing it, with a success flag.
 */
namespace Dalrotia.Acp
{
    public interface ISingleResourceRepository<T> where T : class
    {
        T Get();

        bool Update(T resource);
    }
}
