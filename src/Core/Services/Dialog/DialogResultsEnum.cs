using System.Linq;

namespace PelraLix.Core.Services.Dialog
{
    /// <summary>
    /// Represents possible results from dialog interactions in user's responses.
    /// </summary>
    /// <remarks><c>DialogResultEnum</c> provides a strongly typed way of representing user responses from a dialog, such as confirming an action, canceling, or proceeding with certain actions.</remarks>
    public enum DialogResultsEnum
    {
        /// <summary>
        /// Represents undefined/undetermined result for choices presented during dialog interactions.
        /// </summary>
        /// <remarks>This value can be leveraged to signify that no selection has been made or provide a fallback mechanism in case of unexpected behavior       during the dialog process. In such instances, asserting an undefined response can allow for defensive programming and proper handling of unusual usage scenarios.</remarks>
        Undefined,
        /// <summary>
        /// Represents the affirmative response chosen by the user in a dialog prompt interaction.
        /// </summary>
        /// <remarks>Choosing this option signifies that the user has agreed or confirmed their action within the context of the ongoing dialog. It serves as an essential information point when retrieving this resulting value in subsequent actions. The value corresponds to "Yes" decisions made by users during dialogue between operations, allowing constructive responses within applications.</remarks>
        Yes,

        /// <summary>
        /// Represents the negative response chosen by the user in a dialog prompt interaction.
        /// </summary>
        No
    }
}
