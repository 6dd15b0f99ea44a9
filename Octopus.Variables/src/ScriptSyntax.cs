/*
 * Names four script languages; default(ScriptSyntax) is PowerShell, the zero value.
 */
namespace Octopus.Variables
{
    public enum ScriptSyntax
    {
        PowerShell,
        Bash,
        CSharp,
        Python
    }
}
