using System.Collections.Generic;

namespace SkillsReworked.Systems.Common
{
    /// <summary>
    /// Outcome of a flow plus the messages to show; callers chain notifications onto it.
    /// </summary>
    public sealed class FlowExecutionResult
    {
        private readonly List<FlowNotification> _notifications = new();

        private FlowExecutionResult(bool success)
        {
            Success = success;
        }

        public bool Success { get; }

        public IReadOnlyList<FlowNotification> Notifications => _notifications;

        public static FlowExecutionResult Succeeded() => new(true);

        public static FlowExecutionResult Failed() => new(false);

        public FlowExecutionResult AddNotification(MessageHud.MessageType messageType, string message)
        {
            // Null or empty messages are skipped, so a failure can carry no notification at all.
            if (!string.IsNullOrEmpty(message))
                _notifications.Add(new FlowNotification(messageType, message));

            return this;
        }
    }

    public struct FlowNotification
    {
        public FlowNotification(MessageHud.MessageType messageType, string message)
        {
            MessageType = messageType;
            Message = message;
        }

        public MessageHud.MessageType MessageType { get; }

        public string Message { get; }
    }
}
