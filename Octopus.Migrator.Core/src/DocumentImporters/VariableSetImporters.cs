/*
 * Declares the project and library variable importers, which add no logic of their own. Each
 * passes the log, a VariableSet validator and the variable type registry to VariableSetImporter,
 * closed over ProjectVariables or LibraryVariables.
 */
using Newtonsoft.Json;
using Octopus.Core.Model;
using Octopus.Core.Model.Variables;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Core.Validation;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ProjectVariablesImporter : VariableSetImporter<ProjectVariables>
    {
        public ProjectVariablesImporter(ISystemLog systemLog, IDocumentValidator<VariableSet> validator,
            IVariableTypeRegistry variableTypeRegistry) : base(systemLog, validator, variableTypeRegistry)
        {
        }
    }

    public class LibraryVariablesImporter : VariableSetImporter<LibraryVariables>
    {
        public LibraryVariablesImporter(ISystemLog systemLog, IDocumentValidator<VariableSet> validator,
            IVariableTypeRegistry variableTypeRegistry) : base(systemLog, validator, variableTypeRegistry)
        {
        }
    }
}
