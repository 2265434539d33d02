namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once UnusedMember.Global
    public class NotImplementedResponse : Message
    {
        /// <summary>
        /// These properties are never set here, so they hold null and false until assigned.
        /// </summary>
        public string MethodName { get; set; }

        public bool IsNull { get; set; }

        public bool IsPublic { get; set; }
    }
}
