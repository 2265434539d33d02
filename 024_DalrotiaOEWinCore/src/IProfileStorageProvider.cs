namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Storage for the ProfileId
    /// </summary>
    public interface IProfileStorageProvider
    {
        /// <summary>
        /// Profile identifier needed for some actions
        /// </summary>
        string ProfileId { get; set; }

        /// <summary>
        /// Profile related owner's FirstName
        /// </summary>
        string FirstName { get; set; }

        /// <summary>
        /// Profile related owner's LastName
        /// </summary>
        string LastName { get; set; }

        /// <summary>
        /// Stores the confirmation dialog
        /// </summary>
        string ConfirmationDialog { get; set; }

        /// <summary>
        /// The email
        /// </summary>
        string Email { get; set; }
    }
}
