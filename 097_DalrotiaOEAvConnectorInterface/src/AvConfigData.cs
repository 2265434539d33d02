using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector.Interface
{
	/// <summary>
	/// AV configuration data.
	/// </summary>
	[DataContract]
	public class AvConfigData : System.ICloneable
	{
		/// <summary>
		/// Default constructor for JSON deserialization
		/// </summary>
		public AvConfigData()
		{

		}

        /// <summary>
        /// Creates a new instance of av config data.
        /// </summary>
        /// <param name="guardPasswordProtected"></param>
        public AvConfigData(bool guardPasswordProtected)
        {
            // Stores the flag as given; the parameterless constructor leaves it false.
            GuardPasswordProtected = guardPasswordProtected;
        }

        /// <summary>
        /// Dalrotia guard UI password protected flag.
        /// </summary>
        [DataMember(Name = "guardPasswordProtected")]
        public bool GuardPasswordProtected { get; set; }

		/// <summary>
		/// Clones the current object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Copies through the constructor, so a new serialized member must also be added here
			// or clones lose it.
			return new AvConfigData(this.GuardPasswordProtected);
		}
	}
}
