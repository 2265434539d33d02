/*
 * Declares a public StringResourceReader class that has no members.
 */
namespace Dalrotia.OE.AvConnector
{
    using Dalrotia.OE.WinCore.Interface.ComHelpers;

    using WinCore;
    using WinCore.Interface;
    using Dalrotia.OE.AvConnector.Interface;

    using Dalrotia.OE.AvConnector.Extensions;




    public class StringResourceReader
    {

    }
}
