/*
 * Chat message contract that wraps a CoreMessage, binds to a ChatSlotController, and reports
 * completion through the Action passed to Init.
 */
using System;
using UnityEngine;
using Cyletix.Chat;

public interface IMessage : IEquatable<object>
{
    bool ShouldBeShown();
    CoreMessage GetMessage();
    void Init(GameObject slotContainer, ChatSlotController slotController, Action<IMessage> OnComplete);
    void UpdateCompleteLabel();
    void UpdateMessageString(string message);
    string GetMessageString();
    void Destroy();
    void ReleaseSlotController();
    ChatSlotController GetSlotController();
    void SetSlotController(ChatSlotController slot);
    /// <summary>
    /// Redeclared with new, so calls through an IMessage reference bind to this member.
    /// </summary>
    new int GetHashCode();
}
