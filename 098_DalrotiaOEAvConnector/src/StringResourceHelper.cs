/*
 * Reads a string resource by id through the wrapped reader, retrying once with a buffer of the
 * reported size when the first call fails and asks for more than 64 characters.
 */
using Dalrotia.OE.WinCore.Interface.ComHelpers;
using Dalrotia.OE.AvConnector.Interface;
using System.Text;

namespace Dalrotia.OE.AvConnector
{
  public class StringResourceHelper
  {
    public static string LoadString(CppInterface<IStringResourceReader> resourceLoader, int id)
    {
      var buffer = new StringBuilder(64);
      var bufferSize = buffer.Capacity;
      if (!resourceLoader.Object.LoadString(id, buffer, ref bufferSize)
          && (bufferSize > buffer.Capacity))
      {
        buffer = new StringBuilder(bufferSize);
        if (!resourceLoader.Object.LoadString(id, buffer, ref bufferSize))
        {
          // If the resized call also fails, the result is an empty string.
          buffer = new StringBuilder(64);
        }
      }
      return buffer.ToString();
    }
  }
}
