/*
 * Wraps the ManifestReaderWriter.Factory delegate so callers receive a password-bound
 * reader/writer typed as IManifestReaderWriter.
 */
using Octopus.Data.Model;

namespace Octopus.ImportExport.Import
{
    public class ManifestReaderWriterFactory
    {
        private readonly ManifestReaderWriter.Factory factory;

        public ManifestReaderWriterFactory(ManifestReaderWriter.Factory factory)
        {
            this.factory = factory;
        }

        public IManifestReaderWriter Create(SensitiveString password)
        {
            return factory(password);
        }
    }
}
