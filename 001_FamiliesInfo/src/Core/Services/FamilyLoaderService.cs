using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Реализация сервиса загрузки семейств Revit.
    /// </summary>
    public class FamilyLoaderService : IFamilyLoaderService
    {
        private readonly Autodesk.Revit.ApplicationServices.Application _application;

        public FamilyLoaderService(Autodesk.Revit.ApplicationServices.Application application)
        {
            // Fails at construction rather than on the first LoadFamily call.
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        /// <summary>
        /// Загружает семейство из файла без открытия в активном документе.
        /// </summary>
        public Document LoadFamily(string filePath)
        {
            // An empty path, a missing file and a wrong extension all return null, the same as an
            // open failure, so the caller cannot tell these cases apart.
            if (string.IsNullOrWhiteSpace(filePath))
                return null;

            if (!File.Exists(filePath))
                return null;

            // The extension check ignores case, so ".RFA" is accepted.
            if (!filePath.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase))
                return null;

            // Any exception from opening is swallowed and reported as null.
            try
            {
                // Open the family document without detaching from central
                OpenOptions openOptions = new OpenOptions
                {
                    DetachFromCentralOption = DetachFromCentralOption.DoNotDetach,
                    Audit = false
                };

                // Convert to model path
                ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(filePath);

                // CRITICAL: This method MUST be called from Revit's main thread only.
                // ExternalEvent ensures we're on the correct thread when called.
                Document doc = _application.OpenDocumentFile(modelPath, openOptions);

                // Verify it's a family document
                if (doc != null && doc.IsFamilyDocument)
                    return doc;

                // Not a family, close and return null
                if (doc != null)
                    doc.Close(false);

                // A non-family document has already been closed without saving, so nothing stays
                // open when null is returned.
                return null;
            }
            catch (Exception)
            {
                // File might be corrupted or inaccessible
                // Return null (caller will skip this file)
                return null;
            }
        }

        /// <summary>
        /// Закрывает документ семейства без сохранения.
        /// </summary>
        public void CloseFamily(Document familyDoc)
        {
            if (familyDoc == null)
                return;

            try
            {
                // A document that is no longer valid is skipped. Close(false) discards unsaved
                // changes.
                if (familyDoc.IsValidObject)
                    familyDoc.Close(false);
            }
            catch (Exception)
            {
                // Ignore - document might already be closed or corrupted
            }
        }
    }
}
