/*
 * Carries the outcome of one tool run: a status, a message for the user, a count of affected items
 * and optional detail lines. The static factories build the common shapes, and tools replace
 * Details with their own lists when needed.
 */
using System.Collections.Generic;

namespace FamilyTools.Core.Models
{
    /// <summary>
    /// Result of a tool execution
    /// </summary>
    public class ToolResult
    {
        /// <summary>
        /// A bare new ToolResult() has status Success, since Success is the enum's first member
        /// (value 0).
        /// </summary>
        public ToolResultStatus Status { get; set; }
        public string Message { get; set; } = string.Empty;
        public int AffectedCount { get; set; }
        public List<string> Details { get; set; } = new();

        public static ToolResult Success(string message, int affectedCount = 0)
        {
            return new ToolResult
            {
                Status = ToolResultStatus.Success,
                Message = message,
                AffectedCount = affectedCount
            };
        }

        /// <summary>
        /// Failure and NoChanges results leave AffectedCount at 0 and Details empty.
        /// </summary>
        public static ToolResult Failure(string message)
        {
            return new ToolResult
            {
                Status = ToolResultStatus.Failed,
                Message = message
            };
        }

        public static ToolResult NotFamilyDocument()
        {
            return new ToolResult
            {
                Status = ToolResultStatus.Failed,
                Message = "Открытый документ не является семейством"
            };
        }

        public static ToolResult NoChanges(string message)
        {
            return new ToolResult
            {
                Status = ToolResultStatus.NoChanges,
                Message = message
            };
        }
    }
}
