/// <summary>
/// Contract for shutting the running application down or restarting it.
/// </summary>
public interface IApplication
{
    void Shutdown();

    void Restart();
}
