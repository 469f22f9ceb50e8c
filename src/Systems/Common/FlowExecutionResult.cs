/*
 * Holds the outcome of a player action as a success flag plus an ordered list of messages, and
 * leaves it to the caller to display them. ItemPrice wraps one item cost: CheckAffordable returns
 * null when the player can pay or a failure result otherwise, and Pay takes the items and adds a
 * cost message to an existing result. Flows call CheckAffordable first and Pay only after it has
 * passed.
 */
namespace SkillsReworked.Systems.Common;

using System.Collections.Generic;
using SkillsReworked.Systems.Costs;

/// <summary>Represents the outcome of one feature action. UI code formats and displays
/// notifications, but the decision that produced the result lives outside UI.</summary>
public sealed class FlowExecutionResult
{
    /// <summary>
    /// Messages are kept in the order they were added, which is the order the caller receives them
    /// in.
    /// </summary>
    private readonly List<FlowNotification> _notifications = new();

    private FlowExecutionResult(bool success)
    {
        Success = success;
    }

    public bool Success { get; }
    public IReadOnlyList<FlowNotification> Notifications => _notifications;

    public static FlowExecutionResult Succeeded()
    {
        return new FlowExecutionResult(true);
    }

    public static FlowExecutionResult Failed()
    {
        return new FlowExecutionResult(false);
    }

    public FlowExecutionResult AddNotification(MessageHud.MessageType messageType, string message)
    {
        // Null or empty text is dropped without error, so a flow can pass a message that may be
        // missing.
        if (!string.IsNullOrEmpty(message))
        {
            _notifications.Add(new FlowNotification(messageType, message));
        }

        // Returning the same object allows calls to be chained after Succeeded or Failed.
        return this;
    }
}

/// <summary>One message emitted by a completed or failed flow.</summary>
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

/// <summary>A resolved item requirement shared by flows that charge an item cost.</summary>
internal readonly struct ItemPrice
{
    private readonly string _prefabName;
    private readonly int _amount;

    public ItemPrice(string prefabName, int amount)
    {
        _prefabName = prefabName;
        _amount = amount;
    }

    /// <summary>
    /// A non-positive amount or an empty item name makes the cost free, so both the check and the
    /// payment skip the inventory.
    /// </summary>
    private bool IsFree => _amount <= 0 || string.IsNullOrEmpty(_prefabName);

    public FlowExecutionResult CheckAffordable(Player player, string needKey)
    {
        // Null means the cost can be paid. A failure result carries the formatted shortage
        // message.
        return IsFree || ItemCostService.HasRequiredItems(player, _prefabName, _amount)
            ? null
            : FlowExecutionResult.Failed().AddNotification(MessageHud.MessageType.Center, Format(needKey));
    }

    public void Pay(Player player, FlowExecutionResult result, string costKey)
    {
        // The cost message is added only when the items were actually taken.
        if (!IsFree && ItemCostService.TryConsumeItems(player, _prefabName, _amount))
        {
            result.AddNotification(MessageHud.MessageType.TopLeft, Format(costKey));
        }
    }

    private string Format(string key)
    {
        // Localized text gets the amount as {0} and the item's display name as {1}.
        return string.Format(Localization.instance.Localize(key), _amount, ItemCostService.GetItemDisplayName(_prefabName));
    }
}
