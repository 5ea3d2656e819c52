namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис загрузки семейств Revit.
    /// </summary>
    public interface IFamilyLoaderService
    {
        /// <summary>
        /// Takes a path to a family file and returns a Revit Document.
        /// </summary>
        Document LoadFamily(string filePath);

        /// <summary>
        /// The release counterpart of LoadFamily for a family document.
        /// </summary>
        void CloseFamily(Document familyDoc);
    }
}
