/*
 * Template for family-editing tools. Execute rejects any document that fails CanExecute, which by
 * default means a null or non-family document. It then stores the document and its FamilyManager
 * for the subclass, runs ExecuteInternal and turns any exception into a Failure result. Subclasses
 * that change the model can wrap that work in RunInTransaction, which commits or rolls back
 * depending on the status the work returns.
 */
using System;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools
{
    public abstract class BaseTool : IFamilyTool
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract ToolCategory Category { get; }
        
        /// <summary>
        /// Set only by Execute, so these stay null until the first Execute call and keep the last
        /// document passed in after it.
        /// </summary>
        protected FamilyManager FamilyManager { get; private set; }
        protected Document Document { get; private set; }
        
        public virtual bool CanExecute(Document document)
        {
            return document != null && document.IsFamilyDocument;
        }

        public ToolResult Execute(Document document)
        {
            if (!CanExecute(document))
            {
                return ToolResult.NotFamilyDocument();
            }

            Document = document;
            FamilyManager = document.FamilyManager;

            try
            {
                return ExecuteInternal();
            }
            catch (Exception ex)
            {
                return ToolResult.Failure($"Ошибка: {ex.Message}");
            }
        }

        protected abstract ToolResult ExecuteInternal();

        /// <summary>
        /// Returns a Failure without opening a transaction when Execute has not yet set Document.
        /// </summary>
        protected ToolResult RunInTransaction(string transactionName, Func<ToolResult> action)
        {
            if (Document == null)
                return ToolResult.Failure("Document is null");

            using (var t = new Transaction(Document, transactionName))
            {
                t.Start();
                try
                {
                    var result = action();
                    // Only Success and NoChanges commit; any other status, such as Failed or
                    // Cancelled, rolls back every change the action made, and the result is
                    // returned either way.
                    if (result.Status == ToolResultStatus.Success || result.Status == ToolResultStatus.NoChanges)
                    {
                        t.Commit();
                    }
                    else
                    {
                        t.RollBack();
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    t.RollBack();
                    return ToolResult.Failure("Ошибка: " + ex.Message);
                }
            }
        }
    }
}
