using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools
{
    /// <summary>
    /// Base interface for all family tools
    /// </summary>
    public interface IFamilyTool
    {
        /// <summary>
        /// Tools use Name as the title for their dialogs and transactions.
        /// </summary>
        string Name { get; }
        string Description { get; }
        /// <summary>
        /// The value is used only to group tools, and Other covers tools that fit no specific
        /// group.
        /// </summary>
        ToolCategory Category { get; }
        
        /// <summary>
        /// Executes the tool on the given family document
        /// </summary>
        /// <param name="document">Target family document</param>
        /// <returns>Result of execution</returns>
        ToolResult Execute(Document document);
        
        /// <summary>
        /// Checks if tool can be executed on the document
        /// </summary>
        bool CanExecute(Document document);
    }

    /// <summary>
    /// Categories of tools for grouping
    /// </summary>
    public enum ToolCategory
    {
        Parameters,
        Preview,
        Naming,
        Export,
        Visibility,
        Other
    }
}
