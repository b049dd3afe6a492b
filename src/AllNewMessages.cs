/*
 * Bundles a batch of incoming messages with three fulfillment arrays. Any null argument is
 * replaced by an empty collection, so HasContent can read Count and Length without null checks.
 * HasContent is true when at least one of the four holds an element.
 */
using System.Collections.Generic;
    
public class AllNewMessages
{
    public List<IMessage> messages;
    public object[] myFulfillments;
    public object[] fulfillmentUpdates;
    public object[] fulfillmentDeletions;

    public AllNewMessages(List<IMessage> messages, object[] myFulfillments, object[] fulfillmentUpdates, object[] fulfillmentDeletions)
    {
        this.messages = (messages != null) ? messages : new List<IMessage>();
        this.myFulfillments = (myFulfillments != null) ? myFulfillments : new object[0];
        this.fulfillmentUpdates = (fulfillmentUpdates != null) ? fulfillmentUpdates : new object[0];
        this.fulfillmentDeletions = (fulfillmentDeletions != null) ? fulfillmentDeletions : new object[0];
    }

    public bool HasContent()
    {
        return (messages.Count > 0 ||
            myFulfillments.Length > 0 ||
            fulfillmentUpdates.Length > 0 ||
            fulfillmentDeletions.Length > 0);
    }
}
