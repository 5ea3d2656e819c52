namespace FamilyTools.UI
{
    /// <summary>
    /// Type of toast notification
    /// </summary>
    public enum ToastType
    {
        /// <summary>
        /// Info hides after 3 s, Success after 5 s, Error stays until closed.
        /// </summary>
        Info,
        Success,
        Error
    }
}
