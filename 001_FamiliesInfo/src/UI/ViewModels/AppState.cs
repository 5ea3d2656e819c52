namespace FamiliesInfo.UI.ViewModels
{
    /// <summary>
    /// Состояние главного окна
    /// </summary>
    public enum AppState
    {
        /// <summary>
        /// MainViewModel.UpdateStatus sets these states: Idle when there are no families, Ready
        /// with families but no results, Completed once results exist.
        /// </summary>
        Idle,
        Loading,
        Ready,
        Validating,
        Completed,
        Error
    }
}
