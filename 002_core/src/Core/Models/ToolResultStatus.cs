namespace FamilyTools.Core.Models
{
    /// <summary>
    /// Status of tool execution
    /// </summary>
    public enum ToolResultStatus
    {
        /// <summary>
        /// Tool executed successfully
        /// </summary>
        Success,

        /// <summary>
        /// Tool failed with error
        /// </summary>
        Failed,

        /// <summary>
        /// Tool executed but no changes were made
        /// </summary>
        NoChanges,

        /// <summary>
        /// Tool was cancelled by user
        /// </summary>
        Cancelled
    }
}
